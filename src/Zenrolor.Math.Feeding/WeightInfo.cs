/*
 * Turns a block of 16-bit words collected for one feeding step into a DataTable of material
 * weighings, with one row per 40-word slot. Execute works out a step number from its first
 * parameter. If that number matches the step decoded last, it returns the cached table unchanged;
 * otherwise it converts the buffer, clears and refills the shared table, then records the step.
 * The table and the step number are static, so every instance and every caller share one result
 * object whose rows are replaced on each rebuild. Name and Caption only describe the function's
 * call form.
 */
using ICSharpCode.Core;
using Zenrolor.Basic;
using Zenrolor.Equips;
using Zenrolor.Maths;
using System;
using System.Data;

namespace Zenrolor.Math.Feeding
{
    /// <summary>
    /// 胶料信息
    /// </summary>
    public class WeightInfo : IMath
    {
        #region 参数属性

        /// <summary>
        /// Constant identifier; Caption also uses it to show the call form
        /// Feeding_WeightInfo(StepNumDataName).
        /// </summary>
        public string Name
        {
            get
            {
                return "Feeding_WeightInfo";
            }
        }

        public string Caption
        {
            get
            {
                System.Text.StringBuilder caption = new System.Text.StringBuilder();
                // Builds three lines: a tab plus the localized caption, the localized demo
                // heading, then four spaces and the call form; both resource strings go through
                // StringParser.Parse before being appended.
                caption.Append("\t").AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Feeding_WeightInfo_Caption")));
                caption.AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Demo_Text")));
                caption.Append("    ").Append(this.Name).AppendLine("(StepNumDataName)");
                return caption.ToString();
            }
        }
        #endregion
        /// <summary>
        /// 记录某种条件下的数据结果集,避免重复获取
        /// </summary>
        private static int OriginalStepNum = -1;
        /// <summary>
        /// OriginalStepNum starts at -1, so the first call for any other step rebuilds, while a
        /// requested step of -1 before any rebuild returns the empty table; the step is only
        /// updated after a rebuild finishes without an exception.
        /// </summary>
        private static DataTable OriginalResult = new DataTable();

        /// <summary>
        /// Defines the six columns once per process; Execute only clears rows, so this schema is
        /// kept in every table it returns.
        /// </summary>
        static WeightInfo()
        {
            // The uppercase GUID suffix makes the name unique, and Execute assigns a fresh one on
            // every rebuild.
            OriginalResult.TableName = string.Concat("T_WeightInfo_", Guid.NewGuid().ToString().ToUpper());
            OriginalResult.Columns.Clear();
            OriginalResult.Columns.Add("MaterialName", typeof(string));
            OriginalResult.Columns.Add("SetWeight", typeof(float));
            OriginalResult.Columns.Add("SetUpTolerance", typeof(float));
            OriginalResult.Columns.Add("SetLowTolerance", typeof(float));
            OriginalResult.Columns.Add("RealWeight", typeof(float));
            OriginalResult.Columns.Add("RealTolerance", typeof(float));
        }

        /// <summary>
        /// 为了防止出现异常，构建空数据集
        /// </summary>
        private object NullResult = new DataTable();
        /// <summary>
        /// Words per material slot in buff; only the first 32 of each 40 are decoded here, 22 for
        /// the name and five pairs for the floats.
        /// </summary>
        private int StepLength = 40;

        /// <summary>
        /// 执行函数
        /// </summary>
        /// <param name="parameters">参数列表，第一个参数：步骤号或步骤数据名称</param>
        /// <returns>以数据表形式返回称量信息</returns>
        public object Execute(string[] parameters, object[] buff,string equipBrand)
        {
            short[] intBuff = null;
            // Without a parameter there is no step to resolve, so the cached table is returned
            // rather than NullResult; it may still be empty with only its columns.
            if (parameters == null || parameters.Length == 0)
            {
                LoggingService<WeightInfo>.Error("称量列表函数Feeding_WeightInfo执行异常：未设置正确的参数Feeding_WeightInfo(StepNumDataName)!");
                return OriginalResult;
            }
            int stepNum = -1;
            // A numeric first parameter is the step itself, e.g. "12" gives 12; any other text is
            // treated as a data name read through Factory.Instance.Read, whose first value becomes
            // the step.
            if (!int.TryParse(parameters[0], out stepNum))
            {
                int[] values = null;
                if (!Factory.Instance.Read(parameters[0], ref values))
                {
                    LoggingService<WeightInfo>.Error(string.Format("称量列表函数Feeding_WeightInfo执行异常：从PLC获取当前步骤[{0}]失败!", parameters[0]));
                    return OriginalResult;
                }
                stepNum = values[0];
            }
            // Cache hit: the rows built last time are returned again and buff is not examined at
            // all.
            if (stepNum == OriginalStepNum)
            {
                return OriginalResult;
            }
            try
            {
                #region 获取PLC采集值，并进行类型转换
                // The buffer is converted into intBuff only when exactly one parameter is given.
                if (parameters.Length == 1)
                {
                    //判断采集数据长度是否为40的倍数，是为合法数据，否则为非法数据
                    if (buff.Length == 0 || buff.Length % StepLength != 0)
                    {
                        LoggingService<WeightInfo>.Error(string.Format("称量列表函数Feeding_WeightInfo执行异常：nodeDevice.xml中对应设备变量的长度不合法，必须>0且为{0}的倍数!", StepLength));
                        // A bad length returns NullResult, a table with no columns, and leaves the
                        // cached step unchanged so the next call tries again; e.g. 85 words are
                        // rejected because 85 % 40 = 5.
                        return NullResult;
                    }
                    //将采集数据值赋值给数值型缓存intBuff
                    intBuff = new short[buff.Length];
                    for (int i = 0; i < buff.Length; i++)
                    {
                        // Convert.ToInt16 throws for values outside -32768..32767 or for
                        // non-numeric items; this happens before Rows.Clear, so the catch below
                        // logs it and the previous step's rows come back.
                        intBuff[i] = Convert.ToInt16(buff[i]);
                    }
                }

                #endregion

                OriginalResult.TableName = string.Concat("T_WeightInfo_", Guid.NewGuid().ToString().ToUpper());
                // Rows are cleared in place, so callers still holding the returned table see the
                // new rows too.
                OriginalResult.Rows.Clear(); //清空数据集
                // One row per full slot: 80 words give rows for indexes 1 and 2, with slot 2
                // starting at word 40.
                for (int intBuffIndex = 1; intBuffIndex <= intBuff.Length / StepLength; intBuffIndex++) //扩充数据行
                {
                    int j = 0;

                    DataRow weightInfoRow = OriginalResult.NewRow();
                    short[] temp = new short[22];
                    // Words 0..21 of the slot hold the material name, converted by
                    // DataProcessor.ToString; j then points at word 22.
                    Array.Copy(intBuff, (intBuffIndex - 1) * StepLength + j, temp, 0, temp.Length);
                    j += temp.Length;
                    weightInfoRow["MaterialName"] = DataProcessor.ToString(temp);
                    // Each float is read as a high word, then a low word; for slot 2 SetWeight
                    // uses words 62/63, SetUpTolerance 64/65, SetLowTolerance 66/67, RealWeight
                    // 68/69 and RealTolerance 70/71, leaving 72..79 unread.
                    Int16 weightH = intBuff[(intBuffIndex - 1) * StepLength + j++];
                    Int16 weightL = intBuff[(intBuffIndex - 1) * StepLength + j++];
                    // A case-insensitive match on "Siemens" selects DataProcessor.ToSiemensFloat,
                    // and any other brand uses DataProcessor.ToFloat; the same choice repeats for
                    // each of the five values.
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        weightInfoRow["SetWeight"] = DataProcessor.ToSiemensFloat(weightH, weightL);
                    }
                    else
                    {
                        weightInfoRow["SetWeight"] = DataProcessor.ToFloat(weightH, weightL);
                    }
                    Int16 setUpTorlH = intBuff[(intBuffIndex - 1) * StepLength + j++];
                    Int16 setUpTorlL = intBuff[(intBuffIndex - 1) * StepLength + j++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        weightInfoRow["SetUpTolerance"] = DataProcessor.ToSiemensFloat(setUpTorlH, setUpTorlL);
                    }
                    else
                    {
                        weightInfoRow["SetUpTolerance"] = DataProcessor.ToFloat(setUpTorlH, setUpTorlL);
                    }
                    Int16 setLowTorlH = intBuff[(intBuffIndex - 1) * StepLength + j++];
                    Int16 setLowTorlL = intBuff[(intBuffIndex - 1) * StepLength + j++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        weightInfoRow["SetLowTolerance"] = DataProcessor.ToSiemensFloat(setLowTorlH, setLowTorlL);
                    }
                    else
                    {
                        weightInfoRow["SetLowTolerance"] = DataProcessor.ToFloat(setLowTorlH, setLowTorlL);
                    }
                    Int16 realWeighH = intBuff[(intBuffIndex - 1) * StepLength + j++];
                    Int16 realWeighL = intBuff[(intBuffIndex - 1) * StepLength + j++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        weightInfoRow["RealWeight"] = DataProcessor.ToSiemensFloat(realWeighH, realWeighL);
                    }
                    else
                    {
                        weightInfoRow["RealWeight"] = DataProcessor.ToFloat(realWeighH, realWeighL);
                    }
                    Int16 realTorlH = intBuff[(intBuffIndex - 1) * StepLength + j++];
                    Int16 realTorlL = intBuff[(intBuffIndex - 1) * StepLength + j++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        weightInfoRow["RealTolerance"] = DataProcessor.ToSiemensFloat(realTorlH, realTorlL);
                    }
                    else
                    {
                        weightInfoRow["RealTolerance"] = DataProcessor.ToFloat(realTorlH, realTorlL);
                    }
                    OriginalResult.Rows.Add(weightInfoRow);
                }
                // Recorded only after every row is added, so an exception mid-loop leaves a partly
                // filled table and forces a rebuild on the next call for this step.
                OriginalStepNum = stepNum;
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed; the shared table is returned in whatever
                // state it reached.
                LoggingService<WeightInfo>.Error("胶料称量函数WeightInfo执行异常：" + ex.Message, ex);
            }
            return OriginalResult;
        }
    }
}

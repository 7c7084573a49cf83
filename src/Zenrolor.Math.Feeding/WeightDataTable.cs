/*
 * Builds the weighing list for process-step monitoring by cutting a PLC block into 40-word
 * records, each giving a material name and five 32-bit float values, and making one row per
 * record. Like MixStepList, it keeps one static table and the step number it was built for, and
 * parses again only when the step changes. After a rebuild it moves the last record into the
 * current step's position. Every path except the bad-length one returns the shared table passed
 * through DataProcessor.FormatDataTable with the text columns excluded. The action-name lookups
 * share the "MixAction" cache entry and query with MixStepList.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Zenrolor.Maths;
using ICSharpCode.Core;
using Zenrolor.Basic;
using Zenrolor.Equips;

namespace Zenrolor.Math.Feeding
{
    /// <summary>
    /// 工艺步骤监控中称量列表(每个工艺步骤对应的称量列表)
    /// </summary>
    class WeightDataTable : IMath
    {
        private string MixActionCacheKey = "MixAction";
        private object NullResult = new DataTable();
        private static int OriginalStepNum = -1;
        private static DataTable OriginalResult = new DataTable();
        /// <summary>
        /// Text columns left out of FormatDataTable. The list is filled on the first Execute, and
        /// the Count check keeps repeat calls from adding duplicates.
        /// </summary>
        private List<string> noFormatColumns = new List<string>();
        /// <summary>
        /// 40 words per record, of which the parse reads 1 + 22 + 10 = 33; words 33 to 39 are not
        /// read.
        /// </summary>
        private int StepLength = 40;
        static WeightDataTable()
        {
            OriginalResult.TableName = "T_WeightDataTable_" + Guid.NewGuid().ToString().ToUpper();
            OriginalResult.Columns.Clear();
            OriginalResult.Columns.Add("ActName", typeof(string));          // 动作
            OriginalResult.Columns.Add("JarNum", typeof(string));           // 罐次
            OriginalResult.Columns.Add("MaterialName", typeof(string));     // 物料名称
            OriginalResult.Columns.Add("SetWeight", typeof(float));         // 设定重量
            OriginalResult.Columns.Add("SetUpTolerance", typeof(float));    // 设定上限误差
            OriginalResult.Columns.Add("SetLowTolerance", typeof(float));   // 设定下限误差
            OriginalResult.Columns.Add("RealWeight", typeof(float));        // 实际重量
            OriginalResult.Columns.Add("RealTolerance", typeof(float));     // 实际误差
        }

        public string Caption
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("\t").AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Feeding_WeightDataTable_Caption")));
                sb.AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Demo_Text")));
                sb.Append("    ").Append(Name).AppendLine("(StepNumDataName)");
                return sb.ToString();
            }
        }

        public object Execute(string[] parameters, object[] buff, string equipBrand)
        {
            if (noFormatColumns.Count == 0)
            {
                noFormatColumns.Add("ActName");
                noFormatColumns.Add("JarNum");
                noFormatColumns.Add("MaterialName");
            }

            short[] destData = null;
            if (parameters == null || parameters.Length == 0)
            {
                LoggingService<WeightDataTable>.Error("称量列表函数Feeding_WeightDataTable执行异常：未设置正确的参数Feeding_WeightDataTable(StepNumDataName)!");
                return DataProcessor.FormatDataTable(OriginalResult, noFormatColumns, 3);
            }

            int currentStep = -1;
            // As in MixStepList, parameters[0] is either a literal step number or the name of a
            // PLC variable whose first element is the step.
            if (!int.TryParse(parameters[0], out currentStep))
            {
                int[] stepNum = null;
                if (!Factory.Instance.Read(parameters[0], ref stepNum))
                {
                    LoggingService<WeightDataTable>.Error(string.Format("称量列表函数Feeding_WeightDataTable执行异常：从PLC获取当前步骤[{0}]失败!", parameters[0]));
                    return DataProcessor.FormatDataTable(OriginalResult, noFormatColumns, 3);
                }
                currentStep = stepNum[0];
            }
            // An unchanged step returns the previous rows, formatted again, without examining
            // buff.
            if (currentStep == OriginalStepNum)
                return DataProcessor.FormatDataTable(OriginalResult, noFormatColumns, 3);

            try
            {
                // 解析密炼步骤数据
                if (parameters.Length == 1)
                {
                    // The length must be a positive multiple of 40; for example, 120 words give
                    // three records. Otherwise the unformatted empty NullResult comes back.
                    if (buff.Length == 0 || buff.Length % StepLength != 0)
                    {
                        LoggingService<WeightDataTable>.Error(string.Format("称量列表函数Feeding_WeightDataTable执行异常：nodeDevice.xml中对应设备变量的长度不合法，必须>0且为{0}的倍数!", StepLength));
                        return NullResult;
                    }
                    destData = new short[buff.Length];
                    for (int i = 0; i < buff.Length; i++)
                        destData[i] = Convert.ToInt16(buff[i]);
                }

                OriginalResult.TableName = "T_WeightDataTable_" + Guid.NewGuid().ToString().ToUpper();
                OriginalResult.Rows.Clear();
                for (int i = 1; i <= destData.Length / StepLength; i++)
                {
                    int si = 0;
                    DataRow row = OriginalResult.NewRow();
                    // Word 0 of each record goes to controlWord1 and not into the row. Words 1 to
                    // 22 hold the material name.
                    int controlWord1 = destData[(i - 1) * StepLength + si++];
                    short[] subData = new short[22];
                    Array.Copy(destData, (i - 1) * StepLength + si, subData, 0, subData.Length);
                    si += subData.Length;
                    row["MaterialName"] = DataProcessor.ToString(subData);

                    // Each float spans two words, read high then low, and the same pair is decoded
                    // by the Siemens float helper or the generic one depending on equipBrand.
                    Int16 weightH = destData[(i - 1) * StepLength + si++];
                    Int16 weightL = destData[(i - 1) * StepLength + si++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        row["SetWeight"] = DataProcessor.ToSiemensFloat(weightH, weightL);
                    }
                    else
                    {
                        row["SetWeight"] = DataProcessor.ToFloat(weightH, weightL);
                    }

                    // Words 25–26 give the upper tolerance, 27–28 the lower tolerance, 29–30 the
                    // real weight and 31–32 the real tolerance, each decoded the same way.
                    Int16 setUpTorlH = destData[(i - 1) * StepLength + si++];
                    Int16 setUpTorlL = destData[(i - 1) * StepLength + si++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        row["SetUpTolerance"] = DataProcessor.ToSiemensFloat(setUpTorlH, setUpTorlL);
                    }
                    else
                    {
                        row["SetUpTolerance"] = DataProcessor.ToFloat(setUpTorlH, setUpTorlL);
                    }

                    Int16 setLowTorlH = destData[(i - 1) * StepLength + si++];
                    Int16 setLowTorlL = destData[(i - 1) * StepLength + si++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        row["SetLowTolerance"] = DataProcessor.ToSiemensFloat(setLowTorlH, setLowTorlL);
                    }
                    else
                    {
                        row["SetLowTolerance"] = DataProcessor.ToFloat(setLowTorlH, setLowTorlL);
                    }

                    Int16 realWeighH = destData[(i - 1) * StepLength + si++];
                    Int16 realWeighL = destData[(i - 1) * StepLength + si++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        row["RealWeight"] = DataProcessor.ToSiemensFloat(realWeighH, realWeighL);
                    }
                    else
                    {
                        row["RealWeight"] = DataProcessor.ToFloat(realWeighH, realWeighL);
                    }

                    Int16 realTorlH = destData[(i - 1) * StepLength + si++];
                    Int16 realTorlL = destData[(i - 1) * StepLength + si++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        row["RealTolerance"] = DataProcessor.ToSiemensFloat(realTorlH, realTorlL);
                    }
                    else
                    {
                        row["RealTolerance"] = DataProcessor.ToFloat(realTorlH, realTorlL);
                    }
                    OriginalResult.Rows.Add(row);
                }
                // 组织串料列表
                if (currentStep >= 1 && currentStep < destData.Length / StepLength)
                {
                    DataRow newRow = OriginalResult.NewRow();
                    // The values are copied into a new row first because the last row is about to
                    // be removed from the table.
                    newRow.ItemArray = OriginalResult.Rows[destData.Length / StepLength - 1].ItemArray;
                    // The last row is removed before the step's row so that the lower index
                    // currentStep - 1 does not shift.
                    OriginalResult.Rows.RemoveAt(destData.Length / StepLength - 1);
                    OriginalResult.Rows.RemoveAt(currentStep - 1);
                    OriginalResult.Rows.InsertAt(newRow, currentStep - 1);
                }
                // Updated only when the parse completes. After an exception the stored step stays
                // as it was, so the next call parses again.
                OriginalStepNum = currentStep;
            }
            catch (System.Exception ex)
            {
                LoggingService<WeightDataTable>.Error("工艺步骤监控称量函数Feeding_WeightDataTable执行异常：" + ex.Message, ex);
            }

            return DataProcessor.FormatDataTable(OriginalResult, noFormatColumns, 3);
        }

        public string Name
        {
            get
            {
                return "Feeding_WeightDataTable";
            }
        }

        /// <summary>
        /// Returns ActionCode or showName for an action address from the shared "MixAction" cache,
        /// or an empty string when the cache or the address is missing.
        /// </summary>
        public string GetMixActionCode(int actionAddress)
        {
            if (!CacheFactory.Instance.ContainsKey(MixActionCacheKey))
                CacheMixAction();
            Dictionary<int, DataRow> actionList = CacheFactory.Instance.Get<Dictionary<int, DataRow>>(MixActionCacheKey);
            if (actionList == null) return string.Empty;
            if (!actionList.ContainsKey(actionAddress)) return string.Empty;
            DataRow actionRow = actionList[actionAddress];
            string result = DataProcessor.RowValue(actionRow, "ActionCode", string.Empty);
            return result;
        }

        public string GetMixActionShowName(int actionAddress)
        {
            if (!CacheFactory.Instance.ContainsKey(MixActionCacheKey))
                CacheMixAction();
            Dictionary<int, DataRow> actionList = CacheFactory.Instance.Get<Dictionary<int, DataRow>>(MixActionCacheKey);
            if (actionList == null) return string.Empty;
            if (!actionList.ContainsKey(actionAddress)) return string.Empty;
            DataRow actionRow = actionList[actionAddress];
            string result = DataProcessor.RowValue(actionRow, "showName", string.Empty);
            return result;
        }

        /// <summary>
        /// Loads active rows of PmtMixAction keyed by ActionAddress. The dictionary is cached
        /// before it is filled, nothing is cached without a connection or a table, and a repeated
        /// address makes Add throw.
        /// </summary>
        private void CacheMixAction()
        {
            CacheFactory.Instance.ClearByKey(MixActionCacheKey);
            Dictionary<int, DataRow> termList = new Dictionary<int, DataRow>();
            Zenrolor.Codd.Session.DbHelper dbHelper = DataSourceFactory.Instance.GetDbHelper(DataSourceFactory.MCDbType.Localhost);
            if (dbHelper == null)
            {
                LoggingService<WeightDataTable>.Error("缓存密炼动作异常:获取数据库连接失败!");
                return;
            }

            string sql = "select * from PmtMixAction where DeleteFlag = '0'";
            DataTable dtAction = dbHelper.GetDataTableBySql(sql);
            if (dtAction != null)
                CacheFactory.Instance.Cache(MixActionCacheKey, termList);
            if (dtAction != null && dtAction.Rows.Count > 0)
            {
                foreach (DataRow row in dtAction.Rows)
                {
                    int address = DataProcessor.RowValue(row, "ActionAddress", 0);
                    termList.Add(address, row);
                }
            }
        }
    }
}

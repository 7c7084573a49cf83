/*
 * Turns a block of PLC words into a table of mixing steps, with one row per 15-word record, and
 * resolves each record's condition and action addresses to display names from the local database.
 * Execute first settles the current step number, either from a literal parameter or by reading the
 * named PLC variable. While that number is unchanged it returns the last table untouched.
 * Otherwise it rebuilds the rows of the static OriginalResult table in place, so all instances and
 * callers share one table and one remembered step. The name lookups load their dictionaries into
 * CacheFactory on first use under fixed keys and reuse them on later calls.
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
    public class MixStepList : IMath
    {
        /// <summary>
        /// These cache keys are process-wide through CacheFactory. WeightDataTable's action lookup
        /// uses the same "MixAction" key and the same query, so whichever class loads first fills
        /// the entry for both.
        /// </summary>
        private string MixTermCacheKey = "MixTerm";
        private string MixActionCacheKey = "MixAction";
        /// <summary>
        /// Per-instance empty table with no columns, returned when parameters are missing or the
        /// buffer is badly sized.
        /// </summary>
        private object NullResult = new DataTable();
        /// <summary>
        /// Step number for which OriginalResult was last built, where -1 means never built. It is
        /// static, so all instances share it, and it changes only after a parse finishes without an
        /// exception.
        /// </summary>
        private static int OriginalStepNum = -1;
        private static DataTable OriginalResult = new DataTable();
        /// <summary>
        /// Words per step record: 2 for the condition address, 4 values, 2 for the action address
        /// and 7 more values, matching the 2 + 4 + 2 + 7 reads in Execute.
        /// </summary>
        private int StepLength = 15;
        static MixStepList()
        {
            // The schema is built once per process. The table name gets a GUID here and a new one
            // on each rebuild.
            OriginalResult.TableName = "T_MixStep_" + Guid.NewGuid().ToString().ToUpper();
            OriginalResult.Columns.Clear();
            OriginalResult.Columns.Add("MixStep", typeof(int));             // 密炼步
            OriginalResult.Columns.Add("TermAddress", typeof(int));         // 条件
            OriginalResult.Columns.Add("TermShowName", typeof(string));     // 条件名
            OriginalResult.Columns.Add("MixTime", typeof(int));             // 时间--单位s
            OriginalResult.Columns.Add("MixTemp", typeof(int));             // 温度--单位℃
            OriginalResult.Columns.Add("MixEnergy", typeof(int));           // 能量--单位J
            OriginalResult.Columns.Add("MixPower", typeof(int));            // 功率--单位W
            OriginalResult.Columns.Add("ActionAddress", typeof(int));       // 动作
            OriginalResult.Columns.Add("ActionShowName", typeof(string));   // 动作名
            OriginalResult.Columns.Add("MixPress", typeof(int));            // 压力
            OriginalResult.Columns.Add("MixSpeed", typeof(int));            // 速度
            OriginalResult.Columns.Add("MixRollerGap", typeof(int));        // 辊距--单位mm
            OriginalResult.Columns.Add("MixRamPosition", typeof(int));      // 压砣高度--单位mm
            OriginalResult.Columns.Add("MixTempLimit", typeof(int));        // 温度上限--单位℃
            OriginalResult.Columns.Add("MixTimeLimit", typeof(int));        // 时间上限--单位s
            OriginalResult.Columns.Add("MixEnergyLimit", typeof(int));      // 能量上限--单位J
        }

        public string Name
        {
            get
            {
                return "Feeding_MixStepList";
            }
        }

        public string Caption
        {
            get
            {
                // The caption joins the localized title, a shared demo line and the call form
                // Feeding_MixStepList(StepNumDataName), which shows the single parameter.
                StringBuilder sb = new StringBuilder();
                sb.Append("\t").AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Feeding_MixStepList_Caption")));
                sb.AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Demo_Text")));
                sb.Append("    ").Append(Name).AppendLine("(StepNumDataName)");
                return sb.ToString();
            }
        }

        public object Execute(string[] parameters, object[] buff, string equipBrand)
        {
            short[] destData = null;
            if (parameters == null || parameters.Length == 0)
            {
                LoggingService<MixStepList>.Error("密炼步骤函数Feeding_MixStepList执行异常：未设置正确的参数Feeding_MixStepList(StepNumDataName)!");
                return NullResult;
            }

            // parameters[0] is either the step number itself, such as "3", or the name of a PLC
            // variable. In the second case only the first element of the value read is used.
            int currentStep = -1;
            if (!int.TryParse(parameters[0], out currentStep))
            {
                int[] stepNum = null;
                if (!Factory.Instance.Read(parameters[0], ref stepNum))
                {
                    LoggingService<WeightList>.Error(string.Format("密炼步骤函数Feeding_MixStepList执行异常：从PLC获取当前步骤[{0}]失败!", parameters[0]));
                    // A failed read returns the last built table rather than the empty NullResult,
                    // so callers keep getting the previous steps.
                    return OriginalResult;
                }
                currentStep = stepNum[0];
            }
            // Only the step number decides whether to reparse. While it stays the same, buff is
            // not examined and the old table comes back even if its words changed.
            if (currentStep == OriginalStepNum) return OriginalResult;

            try
            {
                // Only the one-parameter form fills destData. The buffer length must be a positive
                // multiple of 15; for example, 45 words give three steps.
                if (parameters.Length == 1)  // 解析密炼步骤数据
                {
                    if (buff.Length == 0 || buff.Length % StepLength != 0)
                    {
                        LoggingService<MixStepList>.Error(string.Format("密炼步骤函数Feeding_MixStepList执行异常：nodeDevice.xml中对应设备变量的长度不合法，必须>0且为{0}的倍数!", StepLength));
                        return NullResult;
                    }
                    destData = new short[buff.Length];
                    for (int i = 0; i < buff.Length; i++)
                        destData[i] = Convert.ToInt16(buff[i]);
                }

                // Rows are rebuilt in the shared table rather than in a new one, so any caller
                // holding the earlier reference also sees the new rows.
                OriginalResult.TableName = "T_MixStep_" + Guid.NewGuid().ToString().ToUpper();
                OriginalResult.Rows.Clear();
                // i counts steps from 1 and becomes MixStep. Record i starts at word (i - 1) * 15,
                // so step 2 reads words 15 to 29, and si walks through the record in field order.
                for (int i = 1; i <= destData.Length / StepLength; i++)
                {
                    int si = 0;
                    DataRow row = OriginalResult.NewRow();
                    row["MixStep"] = i;
                    // Words 0 and 1 form the 32-bit condition address. Siemens equipment, matched
                    // ignoring case, goes through its own combining helper and any other brand
                    // through the generic one.
                    int constWord1 = destData[(i - 1) * StepLength + si++];
                    int constWord2 = destData[(i - 1) * StepLength + si++];
                    int termAddress = 0;
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        termAddress = DataProcessor.ToSiemensInt32(Convert.ToInt16(constWord1), Convert.ToInt16(constWord2));
                    }
                    else
                    {
                        termAddress = DataProcessor.ToInt32(Convert.ToInt16(constWord1), Convert.ToInt16(constWord2));
                    }
                    row["TermAddress"] = termAddress;
                    // An address with no matching condition gets an empty show name rather than an
                    // error.
                    row["TermShowName"] = GetMixTermShowName(termAddress);
                    row["MixTime"] = destData[(i - 1) * StepLength + si++];
                    row["MixTemp"] = destData[(i - 1) * StepLength + si++];
                    row["MixEnergy"] = destData[(i - 1) * StepLength + si++];
                    row["MixPower"] = destData[(i - 1) * StepLength + si++];
                    int controlWord1 = destData[(i - 1) * StepLength + si++];
                    int controlWord2 = destData[(i - 1) * StepLength + si++];
                    int actionAddress = 0;
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        actionAddress = DataProcessor.ToSiemensInt32(Convert.ToInt16(controlWord1), Convert.ToInt16(controlWord2));
                    }
                    else
                    {
                        actionAddress = DataProcessor.ToInt32(Convert.ToInt16(controlWord1), Convert.ToInt16(controlWord2));
                    }
                    // A record whose action address is 0 is dropped entirely, so MixStep values
                    // can have gaps, such as steps 1, 2 and 4.
                    if (actionAddress == 0)
                        continue;
                    row["ActionAddress"] = actionAddress;
                    row["ActionShowName"] = GetMixActionShowName(actionAddress);
                    // Words 8 to 14 fill the remaining setpoints and limits in column order.
                    row["MixPress"] = destData[(i - 1) * StepLength + si++];
                    row["MixSpeed"] = destData[(i - 1) * StepLength + si++];
                    row["MixRollerGap"] = destData[(i - 1) * StepLength + si++];
                    row["MixRamPosition"] = destData[(i - 1) * StepLength + si++];
                    row["MixTempLimit"] = destData[(i - 1) * StepLength + si++];
                    row["MixTimeLimit"] = destData[(i - 1) * StepLength + si++];
                    row["MixEnergyLimit"] = destData[(i - 1) * StepLength + si++];
                    OriginalResult.Rows.Add(row);
                }
                // This is set only after every row is added. If an exception is thrown, the old
                // step number stays and the next call parses again, though the table may hold only
                // the rows added before the failure.
                OriginalStepNum = currentStep;
            }
            catch (System.Exception ex)
            {
                LoggingService<MixStepList>.Error("密炼步骤函数Feeding_MixStepList执行异常：" + ex.Message, ex);
            }

            return OriginalResult;
        }

        /// <summary>
        /// Both term lookups load the term dictionary on first use. They then return the named
        /// column of the row for the address, or an empty string when the dictionary or the address
        /// is absent.
        /// </summary>
        public string GetMixTermCode(int termAddress)
        {
            if (!CacheFactory.Instance.ContainsKey(MixTermCacheKey))
                CacheMixTerm();
            Dictionary<int, DataRow> termList = CacheFactory.Instance.Get<Dictionary<int, DataRow>>(MixTermCacheKey);
            if (termList == null) return string.Empty;
            if (!termList.ContainsKey(termAddress)) return string.Empty;
            DataRow termRow = termList[termAddress];
            string result = DataProcessor.RowValue(termRow, "TermCode", string.Empty);
            return result;
        }

        public string GetMixTermShowName(int termAddress)
        {
            if (!CacheFactory.Instance.ContainsKey(MixTermCacheKey))
                CacheMixTerm();
            Dictionary<int, DataRow> termList = CacheFactory.Instance.Get<Dictionary<int, DataRow>>(MixTermCacheKey);
            if (termList == null) return string.Empty;
            if (!termList.ContainsKey(termAddress)) return string.Empty;
            DataRow termRow = termList[termAddress];
            string result = DataProcessor.RowValue(termRow, "showName", string.Empty);
            return result;
        }

        /// <summary>
        /// Loads active conditions (DeleteFlag '0') from the local database, keyed by TermAddress.
        /// If there is no connection or the query returns no table, nothing is cached and the next
        /// lookup queries again.
        /// </summary>
        private void CacheMixTerm()
        {
            CacheFactory.Instance.ClearByKey(MixTermCacheKey);
            Dictionary<int, DataRow> termList = new Dictionary<int, DataRow>();
            Zenrolor.Codd.Session.DbHelper dbHelper = DataSourceFactory.Instance.GetDbHelper(DataSourceFactory.MCDbType.Localhost);
            if (dbHelper == null)
            {
                LoggingService<MixStepList>.Error("缓存密炼条件异常:获取数据库连接失败!");
                return;
            }

            string sql = "select * from PmtMixTerm where DeleteFlag = '0'";
            DataTable dtTerm = dbHelper.GetDataTableBySql(sql);
            if (dtTerm != null)
                CacheFactory.Instance.Cache(MixTermCacheKey, termList);
            if (dtTerm != null && dtTerm.Rows.Count > 0)
            {
                foreach (DataRow row in dtTerm.Rows)
                {
                    int address = DataProcessor.RowValue(row, "TermAddress", 0);
                    // Dictionary.Add throws on a repeated TermAddress, which stops loading the
                    // remaining rows.
                    termList.Add(address, row);
                }
            }
        }

        /// <summary>
        /// Action lookups mirror the term lookups, using PmtMixAction keyed by ActionAddress and
        /// returning ActionCode or showName.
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
        /// Same loading pattern as CacheMixTerm, applied to active actions.
        /// </summary>
        private void CacheMixAction()
        {
            CacheFactory.Instance.ClearByKey(MixActionCacheKey);
            Dictionary<int, DataRow> actionList = new Dictionary<int, DataRow>();
            Zenrolor.Codd.Session.DbHelper dbHelper = DataSourceFactory.Instance.GetDbHelper(DataSourceFactory.MCDbType.Localhost);
            if (dbHelper == null)
            {
                LoggingService<MixStepList>.Error("缓存密炼动作异常:获取数据库连接失败!");
                return;
            }

            string sql = "select * from PmtMixAction where DeleteFlag = '0'";
            DataTable dtAction = dbHelper.GetDataTableBySql(sql);
            if (dtAction != null)
                CacheFactory.Instance.Cache(MixActionCacheKey, actionList);
            if (dtAction != null && dtAction.Rows.Count > 0)
            {
                foreach (DataRow row in dtAction.Rows)
                {
                    int address = DataProcessor.RowValue(row, "ActionAddress", 0);
                    actionList.Add(address, row);
                }
            }
        }
    }
}

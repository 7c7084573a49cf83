/*
 * Decodes a block of PLC words describing mixing steps into a DataTable with one row per step,
 * resolving condition and action addresses to display names through two database-backed caches.
 * Execute first settles the current step number, either from a literal integer in parameters[0] or
 * by reading the named PLC variable. It returns the previously built table unchanged when that
 * number matches the one recorded at the last rebuild. Otherwise it converts the buffer to 16-bit
 * words and splits it into 24-word step blocks. It then combines word pairs into 32-bit integers
 * or floats according to the equipment brand and reorders rows around the current step. The result
 * table and the remembered step number are static, so every instance shares them.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using ICSharpCode.Core;
using Zenrolor.Maths;
using Zenrolor.Basic;
using Zenrolor.Equips;
namespace Zenrolor.Math.Feeding
{
    class MixStepDataTable :  IMath
    {
        /// <summary>
        /// Key for the map from TermAddress to PmtMixTerm row, filled by CacheMixTerm.
        /// </summary>
        private string MixTermCacheKey = "MixTerm";
        /// <summary>
        /// Key for this class's action map, filled by CacheMixAction from PmtMixAction rows whose
        /// DeleteFlag is '0'.
        /// </summary>
        private string MixActionCacheKey = "MixAction";
        /// <summary>
        /// Step number recorded at the last complete rebuild. It starts at -1, so the first call
        /// with any other step number parses the buffer.
        /// </summary>
        private static int OriginalStepNum = -1;
        /// <summary>
        /// Shared result, cleared and refilled on each rebuild. Every return path except the two
        /// validation failures returns this table through FormatDataTable.
        /// </summary>
        private static DataTable OriginalResult;
        /// <summary>
        /// Empty table returned when parameters are missing or the buffer length is invalid. It
        /// belongs to each object and is separate from the shared result.
        /// </summary>
        private object NullResult = new DataTable();
        /// <summary>
        /// Words per step block. The offsets consumed in the parsing loop add up to exactly 24, so
        /// a change to the PLC layout must change both.
        /// </summary>
        private int StepLength = 24;
        /// <summary>
        /// Holds the string and single-word integer column names; the float columns are left out.
        /// It is passed with every table handed to FormatDataTable.
        /// </summary>
        private List<string> noFormatColumns = new List<string>();

        /// <summary>
        /// Creates the 14 columns once for the shared table, in the order the parsing loop fills
        /// them. The GUID suffix of the table name is renewed on each rebuild.
        /// </summary>
        static MixStepDataTable()
        {
            MixStepDataTable.OriginalResult = new DataTable();
            MixStepDataTable.OriginalResult.TableName = "T_MixStep_" + Guid.NewGuid().ToString().ToUpper();
            MixStepDataTable.OriginalResult.Columns.Clear();
            MixStepDataTable.OriginalResult.Columns.Add("TermShowName", typeof(string));
            MixStepDataTable.OriginalResult.Columns.Add("MixTime", typeof(int));
            MixStepDataTable.OriginalResult.Columns.Add("MixTimeLimit", typeof(float));
            MixStepDataTable.OriginalResult.Columns.Add("MixTemp", typeof(float));
            MixStepDataTable.OriginalResult.Columns.Add("MixTempLimit", typeof(float));
            MixStepDataTable.OriginalResult.Columns.Add("MixEnergy", typeof(float));
            MixStepDataTable.OriginalResult.Columns.Add("MixEnergyLimit", typeof(float));
            MixStepDataTable.OriginalResult.Columns.Add("MixPower", typeof(int));
            MixStepDataTable.OriginalResult.Columns.Add("MixPowerLimit", typeof(int));
            MixStepDataTable.OriginalResult.Columns.Add("ActionShowName", typeof(string));
            MixStepDataTable.OriginalResult.Columns.Add("MixPress", typeof(float));
            MixStepDataTable.OriginalResult.Columns.Add("MixSpeed", typeof(float));
            MixStepDataTable.OriginalResult.Columns.Add("MixRollerGap", typeof(float));
            MixStepDataTable.OriginalResult.Columns.Add("MixRamPosition", typeof(float));
        }

        #region IMath 成员
        public string Name
        {
            get
            {
                return "Feeding_MixStepDataTable";
            }
        }

        public string Caption
        {
            get
            {
                StringBuilder strTmp = new StringBuilder();
                strTmp.Append("\t").AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Feeding_MixStepDataTable_Caption")));
                strTmp.AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Demo_Text")));
                // Documents the single expected argument, which is either a step number or the
                // name of the PLC variable holding it.
                strTmp.Append("    ").Append(Name).AppendLine("(StepNumDataName)");
                return strTmp.ToString();
            }
        }

        public object Execute(string[] parameters, object[] buff, string equipBrand)
        {
            // Filled once per instance, since it is only populated while empty.
            if (noFormatColumns.Count == 0)
            {
                noFormatColumns.Add("TermShowName");
                noFormatColumns.Add("MixTime");
                noFormatColumns.Add("MixTimeLimit");
                noFormatColumns.Add("MixPower");
                noFormatColumns.Add("MixPowerLimit");
                noFormatColumns.Add("ActionShowName");
            }
            short[] st16Values = null;
            // 检查参数
            if (parameters == null || parameters.Length == 0)
            {
                LoggingService<MixStepDataTable>.Error("密炼步骤函数Feeding_MixStepDataTable执行异常：未设置正确的参数Feeding_MixStepDataTable(StepNumDataName)!");
                return NullResult;
            }

            int curStepNum = -1;
            // A numeric argument is used directly as the step; for example, "3" gives step 3 with
            // no PLC read. Any other text is treated as a PLC variable name, and element 0 of the
            // values read becomes the step.
            if (!int.TryParse(parameters[0], out curStepNum))
            {
                int[] stepNum = null;
                if (!Factory.Instance.Read(parameters[0], ref stepNum))
                {
                    LoggingService<MixStepDataTable>.Error(string.Format("密炼步骤函数Feeding_MixStepDataTable执行异常：从PLC获取当前步骤[{0}]失败!", parameters[0]));
                    // A failed read still returns the last built table, which may belong to an
                    // earlier step.
                    return DataProcessor.FormatDataTable(MixStepDataTable.OriginalResult,noFormatColumns,3);
                }
                curStepNum = stepNum[0];
            }
            // Parsing is skipped while the step is unchanged, so the buffer is neither validated
            // nor re-read within one step. For example, two calls both reporting step 4 parse the
            // buffer once.
            if (curStepNum == MixStepDataTable.OriginalStepNum)
            {
                return DataProcessor.FormatDataTable(MixStepDataTable.OriginalResult, noFormatColumns,3);
            }
            // 解析数据
            try
            {
                // The buffer is converted only when exactly one argument is given.
                if (parameters.Length == 1)
                {
                    // 检查变量长度,大于0且为StepLength的倍数
                    if (buff.Length == 0 || buff.Length % StepLength != 0)
                    {
                        LoggingService<MixStepDataTable>.Error(string.Format("密炼步骤函数Feeding_MixStepDataTable执行异常：nodeDevice.xml中对应设备变量的长度不合法，必须>0且为{0}的倍数!", StepLength));
                        return NullResult;
                    }
                    // 每一条记录有StepLength个变量
                    st16Values = new short[buff.Length];
                    for (int ii = 0; ii < buff.Length; ii++)
                    {
                        // Conversion happens before the table is cleared. An out-of-range word
                        // therefore throws into the catch with the previous rows and
                        // OriginalStepNum untouched, and the next call retries.
                        st16Values[ii] = System.Convert.ToInt16(buff[ii]);
                    }
                }

                // The rename and row clear start an in-place rebuild of the shared table.
                MixStepDataTable.OriginalResult.TableName = "T_MixStep_" + Guid.NewGuid().ToString().ToUpper();
                MixStepDataTable.OriginalResult.Rows.Clear();

                // index counts steps from 1, and block k starts at word (k-1)*24. Offsets within a
                // block are: term address 0-1, time 2, time limit 3, temperature 4-5 and its limit
                // 6-7, energy 8-9 and its limit 10-11, power 12, power limit 13, action address
                // 14-15, pressure 16-17, speed 18-19, roller gap 20-21, ram position 22-23.
                for (int index = 1; index <= st16Values.Length / StepLength; index++)
                {
                    int wordIndex = 0;
                    DataRow row = MixStepDataTable.OriginalResult.NewRow();
                    // wordIndex++ advances after every read, so the order of the statements below
                    // fixes the layout; moving or inserting a read shifts every later field.
                    int mixTermAddressHigh = st16Values[(index - 1) * StepLength + wordIndex++];
                    int mixTermAddressLow = st16Values[(index - 1) * StepLength + wordIndex++];
                    int mixTermAddressValue = 0;
                    // A case-insensitive match on Siemens selects the Siemens helpers, and any
                    // other brand takes the generic ones. A null equipBrand throws into the catch.
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        mixTermAddressValue = DataProcessor.ToSiemensInt32(System.Convert.ToInt16(mixTermAddressHigh), System.Convert.ToInt16(mixTermAddressLow));
                    }
                    else
                    {
                        mixTermAddressValue = DataProcessor.ToInt32(System.Convert.ToInt16(mixTermAddressHigh), System.Convert.ToInt16(mixTermAddressLow));
                    } 
                    // A condition address with no row in the term cache produces an empty name.
                    row["TermShowName"] = GetMixTermShowName(mixTermAddressValue);
                    // Single-word fields go straight into the row without pairing.
                    row["MixTime"] = st16Values[(index - 1) * StepLength + wordIndex++];
                    row["MixTimeLimit"] = st16Values[(index - 1) * StepLength + wordIndex++];
                    int mixTempHigh = st16Values[(index - 1) * StepLength + wordIndex++];
                    int mixTempLow = st16Values[(index - 1) * StepLength + wordIndex++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The same Siemens-or-generic choice repeats for every two-word field
                        // below.
                        row["MixTemp"] = DataProcessor.ToSiemensFloat(Convert.ToInt16(mixTempHigh), Convert.ToInt16(mixTempLow));
                    }
                    else
                    {
                        row["MixTemp"] = DataProcessor.ToFloat(Convert.ToInt16(mixTempHigh), Convert.ToInt16(mixTempLow));
                    }
                    int mixTempLimitHigh = st16Values[(index - 1) * StepLength + wordIndex++];
                    int mixTempLimitLow = st16Values[(index - 1) * StepLength + wordIndex++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        row["MixTempLimit"] = DataProcessor.ToSiemensFloat(Convert.ToInt16(mixTempLimitHigh), Convert.ToInt16(mixTempLimitLow));
                    }
                    else
                    {
                        row["MixTempLimit"] = DataProcessor.ToFloat(Convert.ToInt16(mixTempLimitHigh), Convert.ToInt16(mixTempLimitLow));
                    }
                    int mixEnergyHigh = st16Values[(index - 1) * StepLength + wordIndex++];
                    int mixEnergyLow = st16Values[(index - 1) * StepLength + wordIndex++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        row["MixEnergy"] = DataProcessor.ToSiemensFloat(Convert.ToInt16(mixEnergyHigh), Convert.ToInt16(mixEnergyLow));
                    }
                    else
                    {
                        row["MixEnergy"] = DataProcessor.ToFloat(Convert.ToInt16(mixEnergyHigh), Convert.ToInt16(mixEnergyLow));
                    }
                    int mixEnergyLimitHigh = st16Values[(index - 1) * StepLength + wordIndex++];
                    int mixEnergyLimitLow = st16Values[(index - 1) * StepLength + wordIndex++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        row["MixEnergyLimit"] = DataProcessor.ToSiemensFloat(Convert.ToInt16(mixEnergyLimitHigh), Convert.ToInt16(mixEnergyLimitLow));
                    }
                    else
                    {
                        row["MixEnergyLimit"] = DataProcessor.ToFloat(Convert.ToInt16(mixEnergyLimitHigh), Convert.ToInt16(mixEnergyLimitLow));
                    }
                    row["MixPower"] = st16Values[(index - 1) * StepLength + wordIndex++];
                    row["MixPowerLimit"] = st16Values[(index - 1) * StepLength + wordIndex++];
                    int mixActionAddressHigh = st16Values[(index - 1) * StepLength + wordIndex++];
                    int mixActionAddressLow = st16Values[(index - 1) * StepLength + wordIndex++];
                    int mixActionAddressValue = 0;
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        mixActionAddressValue = DataProcessor.ToSiemensInt32(System.Convert.ToInt16(mixActionAddressHigh), System.Convert.ToInt16(mixActionAddressLow));
                    }
                    else
                    {
                        mixActionAddressValue = DataProcessor.ToInt32(System.Convert.ToInt16(mixActionAddressHigh), System.Convert.ToInt16(mixActionAddressLow));
                    } 

                    // Resolved through this class's own action cache under the MixAction key.
                    row["ActionShowName"] = GetMixActionShowName(mixActionAddressValue);
                    int mixPressHigh = st16Values[(index - 1) * StepLength + wordIndex++];
                    int mixPressLow = st16Values[(index - 1) * StepLength + wordIndex++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        row["MixPress"] = DataProcessor.ToSiemensFloat(Convert.ToInt16(mixPressHigh), Convert.ToInt16(mixPressLow));
                    }
                    else
                    {
                        row["MixPress"] = DataProcessor.ToFloat(Convert.ToInt16(mixPressHigh), Convert.ToInt16(mixPressLow));
                    }
                    int mixSpeedHigh = st16Values[(index - 1) * StepLength + wordIndex++];
                    int mixSpeedLow = st16Values[(index - 1) * StepLength + wordIndex++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        row["MixSpeed"] = DataProcessor.ToSiemensFloat(Convert.ToInt16(mixSpeedHigh), Convert.ToInt16(mixSpeedLow));
                    }
                    else
                    {
                        row["MixSpeed"] = DataProcessor.ToFloat(Convert.ToInt16(mixSpeedHigh), Convert.ToInt16(mixSpeedLow));
                    }
                    int mixRollerGapHigh = st16Values[(index - 1) * StepLength + wordIndex++];
                    int mixRollerGapLow = st16Values[(index - 1) * StepLength + wordIndex++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        row["MixRollerGap"] = DataProcessor.ToSiemensFloat(Convert.ToInt16(mixRollerGapHigh), Convert.ToInt16(mixRollerGapLow));
                    }
                    else
                    {
                        row["MixRollerGap"] = DataProcessor.ToFloat(Convert.ToInt16(mixRollerGapHigh), Convert.ToInt16(mixRollerGapLow));
                    }
                    int mixRamPositionHigh = st16Values[(index - 1) * StepLength + wordIndex++];
                    int mixRamPositionLow = st16Values[(index - 1) * StepLength + wordIndex++];
                    if (equipBrand.Equals("Siemens", StringComparison.CurrentCultureIgnoreCase))
                    {
                        row["MixRamPosition"] = DataProcessor.ToSiemensFloat(Convert.ToInt16(mixRamPositionHigh), Convert.ToInt16(mixRamPositionLow));
                    }
                    else
                    {
                        row["MixRamPosition"] = DataProcessor.ToFloat(Convert.ToInt16(mixRamPositionHigh), Convert.ToInt16(mixRamPositionLow));
                    }
                    MixStepDataTable.OriginalResult.Rows.Add(row);
                }

                // Reordering runs only when the step is at least 1 and below n-1, where n is the
                // number of blocks. Step 0, or any step from n-1 upward, keeps the parsed order.
                if (curStepNum >= 1 && curStepNum < (st16Values.Length / StepLength) - 1)
                {
                    DataRow nextRow = OriginalResult.NewRow();
                    // Both copies are taken before any removal, because the removals detach these
                    // rows and shift the indexes.
                    nextRow.ItemArray = OriginalResult.Rows[(st16Values.Length / StepLength) - 2].ItemArray;

                    DataRow endRow = OriginalResult.NewRow();
                    endRow.ItemArray = OriginalResult.Rows[(st16Values.Length / StepLength) - 1].ItemArray;

                    // Removing the last row before the second-to-last keeps index n-2 valid.
                    OriginalResult.Rows.RemoveAt((st16Values.Length / StepLength) - 1);
                    OriginalResult.Rows.RemoveAt((st16Values.Length / StepLength) - 2);
                    // Worked example with n = 5 and step 2: rows r1..r5 become r1 r2 r3 after the
                    // two removals and r1 r3 here. They become r1 after the guarded removal, r1 r4
                    // after the copy of r4 is inserted, and r1 r4 r5 after the copy of r5 is
                    // inserted.
                    OriginalResult.Rows.RemoveAt(curStepNum - 1);

                    // Guarded because the row after the current step may already be gone. With n =
                    // 5 and step 3 only r1 r2 remain, so this removal is skipped.
                    if (OriginalResult.Rows.Count >= curStepNum)
                    {
                        OriginalResult.Rows.RemoveAt(curStepNum - 1);
                    }

                    OriginalResult.Rows.InsertAt(nextRow, curStepNum - 1);

                    // The copy of the last block goes back only while fewer than n-2 rows remain.
                    // In the n = 5, step 3 case the table already holds r1 r2 r4, so the copy is
                    // dropped.
                    if (OriginalResult.Rows.Count<(st16Values.Length / StepLength) - 2)
                    {
                        OriginalResult.Rows.InsertAt(endRow, curStepNum);
                    }
                }
                // Recorded only after a complete rebuild, so an exception above keeps the old
                // number and the next call parses again.
                MixStepDataTable.OriginalStepNum = curStepNum;
            }
            catch (Exception ex)
            {
                // The error is only logged, and the shared table is still returned. If the failure
                // came after the clear, it may be empty or partly rebuilt.
                LoggingService<MixStepDataTable>.Error(("密炼步骤函数Feeding_MixStepDataTable执行异常：" + ex.Message), ex);
            }
            return DataProcessor.FormatDataTable(MixStepDataTable.OriginalResult, noFormatColumns, 3);
        }

        #endregion

        /// <summary>
        /// 缓存密炼条件
        /// 缓存PLC常数点位地址和密炼条件
        /// </summary>
        private void CacheMixTerm()
        {
            // Clearing first leaves the key absent when the helper or the query result is null, so
            // the next lookup retries. A query with no rows still caches an empty map, which stops
            // further reloads.
            CacheFactory.Instance.ClearByKey(this.MixTermCacheKey);
            Dictionary<int, DataRow> termList = new Dictionary<int, DataRow>();

            Zenrolor.Codd.Session.DbHelper dbHelper = DataSourceFactory.Instance.GetDbHelper(DataSourceFactory.MCDbType.Conn_TmpData);
            if (dbHelper == null)
            {
                LoggingService<MixStepDataTable>.Error("缓存密炼条件异常:获取数据库连接失败!");
                return;
            }
            // Only rows with DeleteFlag '0' become lookup entries.
            string sql = @"select * from PmtMixTerm where DeleteFlag = '0'";
            DataTable dt = dbHelper.GetDataTableBySql(sql);
            if (dt != null)
            {
                CacheFactory.Instance.Cache<Dictionary<int, DataRow>>(this.MixTermCacheKey, termList);
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow r in dt.Rows)
                {
                    // A row without a TermAddress takes the default 0 passed to RowValue. A
                    // repeated address makes Add throw, and when this runs from Execute that lands
                    // in its catch.
                    int addr = r.RowValue<int>("TermAddress", 0);
                    termList.Add(addr, r);
                }
            }
        }

        /// <summary>
        /// 获取密炼条件代码
        /// </summary>
        /// <param name="termAddress"></param>
        /// <returns></returns>
        public string GetMixTermCode(int termAddress)
        {
            // Follows the same load-on-first-use path as GetMixTermShowName but reads TermCode. An
            // absent map or an unknown address gives an empty string.
            if (!CacheFactory.Instance.ContainsKey(this.MixTermCacheKey))
            {
                CacheMixTerm();
            }

            Dictionary<int, DataRow> termList = CacheFactory.Instance.Get<Dictionary<int, DataRow>>(this.MixTermCacheKey);
            if (termList == null)
            {
                return string.Empty;
            }

            if (!termList.ContainsKey(termAddress))
            {
                return string.Empty;
            }

            DataRow dr = termList[termAddress];
            //当PLC密炼条件在缓存中时，使用地址所对应的别名
            string newValue = dr.RowValue<string>("TermCode", string.Empty);
            return newValue;
        }

        /// <summary>
        /// 获取密炼条件别称
        /// </summary>
        /// <param name="termAddress"></param>
        /// <returns></returns>
        public string GetMixTermShowName(int termAddress)
        {
            // Loads the term map when its key is missing, then returns the row's showName value.
            // It gives an empty string when the map can't be read or the address has no PmtMixTerm
            // row.
            if (!CacheFactory.Instance.ContainsKey(this.MixTermCacheKey))
            {
                CacheMixTerm();
            }
            Dictionary<int, DataRow> termList = CacheFactory.Instance.Get<Dictionary<int, DataRow>>(this.MixTermCacheKey);
            if (termList == null)
            {
                return string.Empty;
            }
            if (!termList.ContainsKey(termAddress))
            {
                return string.Empty;
            }

            DataRow dr = termList[termAddress];
            //当PLC密炼条件在缓存中时，使用地址所对应的别名
            string newValue = dr.RowValue<string>("showName", string.Empty);
            return newValue;
        }

        /// <summary>
        /// 缓存密炼动作
        /// 缓存PLC常数点位地址和密炼动作
        /// </summary>
        private void CacheMixAction()
        {
            // Works like CacheMixTerm, but over PmtMixAction rows keyed by ActionAddress. A
            // duplicate address throws from Add, and a null result leaves the key absent for a
            // retry.
            CacheFactory.Instance.ClearByKey(this.MixActionCacheKey);
            Dictionary<int, DataRow> actionList = new Dictionary<int, DataRow>();

            Zenrolor.Codd.Session.DbHelper dbHelper = DataSourceFactory.Instance.GetDbHelper(DataSourceFactory.MCDbType.Conn_TmpData);
            if (dbHelper == null)
            {
                LoggingService<MixStepDataTable>.Error("缓存密炼动作异常:获取数据库连接失败!");
                return;
            }
            string sql = @"select * from PmtMixAction where DeleteFlag = '0'";
            DataTable dt = dbHelper.GetDataTableBySql(sql);
            if (dt != null)
            {
                CacheFactory.Instance.Cache<Dictionary<int, DataRow>>(this.MixActionCacheKey, actionList);
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow r in dt.Rows)
                {
                    int addr = r.RowValue<int>("ActionAddress", 0);
                    actionList.Add(addr, r);
                }
            }
        }

        /// <summary>
        /// 获取密炼动作代码
        /// </summary>
        /// <param name="actionAddress"></param>
        /// <returns></returns>
        public string GetMixActionCode(int actionAddress)
        {
            // Reads the ActionCode column of the cached action row, loading the map first if its
            // key is absent. It returns an empty string when the map or the address is missing.
            if (!CacheFactory.Instance.ContainsKey(this.MixActionCacheKey))
            {
                CacheMixAction();
            }

            Dictionary<int, DataRow> actionList = CacheFactory.Instance.Get<Dictionary<int, DataRow>>(this.MixActionCacheKey);
            if (actionList == null)
            {
                return string.Empty;
            }

            if (!actionList.ContainsKey(actionAddress))
            {
                return string.Empty;
            }

            DataRow dr = actionList[actionAddress];
            //当PLC密炼动作在缓存中时，使用地址所对应的别名
            string newValue = dr.RowValue<string>("ActionCode", string.Empty);
            return newValue;
        }

        /// <summary>
        /// 获取密炼动作别称
        /// </summary>
        /// <param name="actionAddress"></param>
        /// <returns></returns>
        public string GetMixActionShowName(int actionAddress)
        {
            // Execute calls this once per step. It loads the action map on first use, then returns
            // the row's display name, or an empty string for an unmapped address.
            if (!CacheFactory.Instance.ContainsKey(this.MixActionCacheKey))
            {
                CacheMixAction();
            }
            Dictionary<int, DataRow> actionList = CacheFactory.Instance.Get<Dictionary<int, DataRow>>(this.MixActionCacheKey);
            if (actionList == null)
            {
                return string.Empty;
            }
            if (!actionList.ContainsKey(actionAddress))
            {
                return string.Empty;
            }

            DataRow dr = actionList[actionAddress];
            //当PLC密炼动作在缓存中时，使用地址所对应的别名
            string newValue = dr.RowValue<string>("showName", string.Empty);
            return newValue;
        }
    }
}

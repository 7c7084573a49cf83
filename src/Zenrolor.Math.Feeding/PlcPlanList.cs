/*
 * Decodes a fixed 216-word PLC block into up to three production plan rows for a named device,
 * such as Mix or Mill, and looks up a display name for each plan state. Each device name gets its
 * own remembered copy of the last buffer and its own result table, both kept in static
 * dictionaries created on first use. Execute compares the new buffer with the remembered one and
 * parses again only when some word differs; otherwise it returns the same table object. State
 * names come from SysCode rows cached on first use under the "PlanState" key.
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
    public class PlcPlanList : IMath
    {
        private string PlanStateCacheKey = "PlanState";
        private object NullResult = new DataTable();
        /// <summary>
        /// Schema template. Each device's table is a Clone of it, which copies the columns but not
        /// the rows, and this template is returned empty when no parameter is given.
        /// </summary>
        private static DataTable OriginalResult = new DataTable();
        /// <summary>
        /// Three plan records of 72 words each: 22 + 22 + 12 text words, then state, plan count,
        /// real count, current count, one skipped word, NumModifyMin and 10 more skipped words.
        /// </summary>
        private static int TotalLength = 216;
        /// <summary>
        /// Per-device last buffer and result table, keyed by the first parameter and never removed.
        /// </summary>
        private static Dictionary<string, object[]> DicOriginalData = new Dictionary<string, object[]>();
        private static Dictionary<string, DataTable> DicOriginalResult = new Dictionary<string, DataTable>();
        static PlcPlanList()
        {
            OriginalResult.TableName = "T_PLCPlanList_" + Guid.NewGuid().ToString().ToUpper();
            OriginalResult.Columns.Clear();
            OriginalResult.Columns.Add("PlanID", typeof(string));
            OriginalResult.Columns.Add("RecipeMaterialName", typeof(string));
            OriginalResult.Columns.Add("RecipeVersion", typeof(string));
            OriginalResult.Columns.Add("PlanState", typeof(int));
            OriginalResult.Columns.Add("PlanNum", typeof(int));
            OriginalResult.Columns.Add("RealNum", typeof(int));
            OriginalResult.Columns.Add("CurNum", typeof(int));
            OriginalResult.Columns.Add("PlanStateName", typeof(string));
            OriginalResult.Columns.Add("NumModifyMin", typeof(int));
        }

        public string Name
        {
            get
            {
                return "Feeding_PlcPlanList";
            }
        }

        public string Caption
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("\t").AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Feeding_PlcPlanList_Caption")));
                sb.AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Demo_Text")));
                sb.Append("    ").Append(Name).AppendLine("(Mix|Mill)");
                return sb.ToString();
            }
        }

        public object Execute(string[] parameters, object[] buff, string equipBrand)
        {
            if (parameters == null || parameters.Length == 0)
            {
                LoggingService<PlcPlanList>.Error("PLC计划列表函数Feeding_PlcPlanList执行异常：参数不能为空，请为函数设置1个参数!");
                return OriginalResult;
            }

            string deviceName = parameters[0];
            // The first use of a device seeds an all-zero buffer, so an all-zero first block
            // compares equal and returns the still-empty table.
            if (!DicOriginalData.ContainsKey(deviceName))
            {
                object[] origData = new object[TotalLength];
                for (int i = 0; i < origData.Length; i++)
                    origData[i] = 0;
                DicOriginalData.Add(deviceName, origData);

                DataTable newResult = OriginalResult.Clone();
                newResult.TableName = deviceName + "_" + Guid.NewGuid().ToString();
                DicOriginalResult.Add(deviceName, newResult);
            }

            short[] destBuff = null;
            // The length check runs after the device entry is created, so a call with the wrong
            // length still registers the device.
            if (buff.Length != TotalLength)
            {
                LoggingService<PlcPlanList>.Error(string.Format("PLC计划列表函数Feeding_PlcPlanList执行异常：nodeDevice.xml中对应设备变量的长度不合法，必须len={0}!", TotalLength));
                return NullResult;
            }
            try
            {
                object[] currBuff = null;
                if (DicOriginalData.ContainsKey(deviceName))
                    currBuff = DicOriginalData[deviceName];
                // Unchanged data returns the same cached table without touching its name or rows.
                if (DataProcessor.IsSameArrayValue(buff, currBuff))
                    return DicOriginalResult[deviceName];

                // The new words are copied into the stored array in place, so the next call
                // compares against them.
                Array.Copy(buff, currBuff, buff.Length);
                DicOriginalResult[deviceName].TableName = deviceName + "_" + Guid.NewGuid().ToString().ToUpper();
                DicOriginalResult[deviceName].Rows.Clear();
                destBuff = new short[buff.Length];
                for (int i = 0; i < buff.Length; i++)
                    destBuff[i] = System.Convert.ToInt16(buff[i]);

                // 组织解析执行
                int nextPos = 0;
                // Record i starts at word 72 * i, so the second plan starts at word 72. Within a
                // record, PlanState sits at offset 56 and NumModifyMin at offset 61.
                for (int i = 0; i < 3; i++)
                {
                    DataRow row = DicOriginalResult[deviceName].NewRow();
                    // The 22-word array serves both PlanID and RecipeMaterialName, then a 12-word
                    // array replaces it for the version. Each ToString call reads the array before
                    // it is overwritten.
                    short[] subData = new short[22];
                    Array.Copy(destBuff, nextPos, subData, 0, subData.Length);
                    row["PlanID"] = DataProcessor.ToString(subData);
                    nextPos += subData.Length;
                    Array.Copy(destBuff, nextPos, subData, 0, subData.Length);
                    row["RecipeMaterialName"] = DataProcessor.ToString(subData);
                    nextPos += subData.Length;
                    subData = new short[12];
                    Array.Copy(destBuff, nextPos, subData, 0, subData.Length);
                    row["RecipeVersion"] = DataProcessor.ToString(subData);
                    nextPos += subData.Length;
                    row["PlanState"] = destBuff[nextPos];
                    row["PlanStateName"] = GetPlanStateName(destBuff[nextPos]);
                    nextPos++;
                    row["PlanNum"] = destBuff[nextPos];
                    nextPos++;
                    row["RealNum"] = destBuff[nextPos];
                    nextPos++;
                    row["CurNum"] = destBuff[nextPos];
                    nextPos++;
                    // This word between CurNum and NumModifyMin is skipped, as are the last 10
                    // words of each record.
                    nextPos++;
                    row["NumModifyMin"] = destBuff[nextPos];
                    nextPos++;
                    nextPos += 10;

                    // Slots whose PlanID decodes to null or empty are left out, so the table holds
                    // 0 to 3 rows.
                    if (DataProcessor.IsNullOrEmpty(row["PlanID"]))
                        continue;
                    DicOriginalResult[deviceName].Rows.Add(row);
                }
                return DicOriginalResult[deviceName];
            }
            catch (System.Exception err)
            {
                // Conversion or decoding errors are logged, and the empty NullResult is returned
                // instead of the device table.
                LoggingService<PlcPlanList>.Error("解析PLC计划列表异常：" + err.Message, err);
                return NullResult;
            }
        }

        /// <summary>
        /// Returns ItemName of the SysCode row whose ItemCode equals the state, or an empty string
        /// if the codes did not load or the state is unknown.
        /// </summary>
        public string GetPlanStateName(int planState)
        {
            if (!CacheFactory.Instance.ContainsKey(PlanStateCacheKey))
                CachePlanState();
            Dictionary<int, DataRow> stateList = CacheFactory.Instance.Get<Dictionary<int, DataRow>>(PlanStateCacheKey);
            if (stateList == null) return string.Empty;
            if (!stateList.ContainsKey(planState)) return string.Empty;
            DataRow stateRow = stateList[planState];
            string result = DataProcessor.RowValue(stateRow, "ItemName", string.Empty);
            return result;
        }

        /// <summary>
        /// Same load-then-cache pattern as the mix lookups. An empty dictionary is cached as soon
        /// as the query returns a table and is filled afterwards. A failed connection caches
        /// nothing, and a repeated ItemCode makes Add throw.
        /// </summary>
        private void CachePlanState()
        {
            CacheFactory.Instance.ClearByKey(PlanStateCacheKey);
            Dictionary<int, DataRow> stateList = new Dictionary<int, DataRow>();
            Zenrolor.Codd.Session.DbHelper dbHelper = DataSourceFactory.Instance.GetDbHelper(DataSourceFactory.MCDbType.Localhost);
            if (dbHelper == null)
            {
                LoggingService<MixStepList>.Error("缓存计划状态异常:获取数据库连接失败!");
                return;
            }

            string sql = "select * from SysCode where TypeID = 'PlanState'";
            DataTable dtState = dbHelper.GetDataTableBySql(sql);
            if (dtState != null)
                CacheFactory.Instance.Cache(PlanStateCacheKey, stateList);
            if (dtState != null && dtState.Rows.Count > 0)
            {
                foreach (DataRow row in dtState.Rows)
                {
                    int code = DataProcessor.RowValue(row, "ItemCode", 0);
                    stateList.Add(code, row);
                }
            }
        }
    }
}

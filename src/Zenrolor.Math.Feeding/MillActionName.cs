/*
 * Turns a single PLC word holding a mill action address into that action's display name. Execute
 * checks that exactly one value arrived, narrows it to a 16-bit integer and passes it to
 * GetMillActionShowName. On first use, GetMillActionShowName loads the PmtMillAction table into a
 * CacheFactory entry keyed by address, then looks the address up there. A failure inside Execute
 * comes back as the text "NULL", while an address with no matching row comes back as an empty
 * string.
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
    class MillActionName :  IMath
    {
        /// <summary>
        /// The presence check, the read and the reload all use this one key, so they must stay in
        /// step.
        /// </summary>
        private string MillActionCacheKey = "MillActionAddress";
        /// <summary>
        /// Returned on a wrong buffer length or any exception during parsing or lookup; callers get
        /// the text NULL, not a null reference.
        /// </summary>
        private object NullResult = "NULL";
        /// <summary>
        /// Execute accepts exactly one buffered value, and the name is looked up from that single
        /// word.
        /// </summary>
        private static int TotalLength = 1;

        #region IMath 成员

        public string Caption
        {
            get
            {
                // Help text: the localized caption after a tab, the shared demo line, then the
                // function name indented by four spaces.
                StringBuilder strTmp = new StringBuilder();
                strTmp.Append("\t").AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Feeding_MillActionName_Caption")));
                strTmp.AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Demo_Text")));
                strTmp.Append("    ").Append(Name);
                return strTmp.ToString();
            }
        }

        public object Execute(string[] parameters, object[] buff, string equipBrand)
        {
            short[] st16Values = null;
            // 检查参数
            if (buff.Length != MillActionName.TotalLength)
            {
                LoggingService<MillActionName>.Error(string.Format("PLC计划列表函数Feeding_MillActionName执行异常：nodeDevice.xml中对应设备变量的长度不合法，必须len={0}!", MillActionName.TotalLength));
                return NullResult;
            }
            // 解析数据
            try
            {
                st16Values = new short[buff.Length];
                for (int ii = 0; ii < buff.Length; ii++)
                {
                    // Convert.ToInt16 throws for values outside -32768..32767 or for non-numeric
                    // entries, and the catch below turns that into NullResult; for example, a
                    // boxed 40000 ends as "NULL".
                    st16Values[ii] = System.Convert.ToInt16(buff[ii]);
                }

                // 开炼动作名称

                string actionShowName = GetMillActionShowName(st16Values[buff.Length - 1]);

                // 返回解析数据
                return actionShowName;
            }
            catch (Exception ex)
            {
                LoggingService<MillActionName>.Error(("解析PLC计划列表异常：" + ex.Message), ex);
                return NullResult;
            }
        }

        public string Name
        {
            get
            {
                return "Feeding_MillActionName";
            }
        }

        #endregion

        public string GetMillActionShowName(int actionAddress)
        {
            // Loads only when the key is missing. An empty map cached after an empty query counts
            // as present, so no reload happens until the key is cleared.
            if (!CacheFactory.Instance.ContainsKey(this.MillActionCacheKey))
            {
                CacheMillAction();
            }

            Dictionary<int, DataRow> actionList = CacheFactory.Instance.Get<Dictionary<int, DataRow>>(this.MillActionCacheKey);
            if (actionList == null)
            {
                return string.Empty;
            }

            // An unknown address gives an empty string, which differs from the NULL text that
            // Execute returns on failure.
            if (!actionList.ContainsKey(actionAddress))
            {
                return string.Empty;
            }

            DataRow dr = actionList[actionAddress];
            //当PLC常数在缓存中时，使用地址所对应的别名
            string newValue = dr.RowValue("ShowName", string.Empty);
            return newValue;
        }

        /// <summary>
        /// 缓存【开炼动作地址】和【开炼动作别称】
        /// 缓存PLC常数点位地址和开炼动作别称
        /// </summary>
        private void CacheMillAction()
        {
            // Clearing first means that if the helper is missing or the query returns null, the
            // key stays absent and the next lookup tries again.
            CacheFactory.Instance.ClearByKey(this.MillActionCacheKey);
            Dictionary<int, DataRow> actionList = new Dictionary<int, DataRow>();

            Zenrolor.Codd.Session.DbHelper dbHelper = DataSourceFactory.Instance.GetDbHelper(DataSourceFactory.MCDbType.Conn_TmpData);
            if (dbHelper == null)
            {
                LoggingService<MillActionName>.Error("缓存开炼步骤名称异常:获取数据库连接失败!");
                return;
            }
            string sql = @"select * from PmtMillAction ";
            DataTable dt = dbHelper.GetDataTableBySql(sql);
            if (dt != null)
            {
                // The map is cached only when the query returned a table. The rows are added to
                // the local dictionary after this call.
                CacheFactory.Instance.Cache<Dictionary<int, DataRow>>(this.MillActionCacheKey, actionList);
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow r in dt.Rows)
                {
                    // 0 is the default passed to RowValue for a row without an address. Two rows
                    // with the same address make Add throw, and when this runs from Execute that
                    // ends as NullResult.
                    int actionAddress = r.RowValue<int>("ActionAddress", 0);
                    actionList.Add(actionAddress, r);
                }
            }
        }
    }
}

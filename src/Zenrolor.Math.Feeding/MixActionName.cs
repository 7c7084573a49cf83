/*
 * Maps one PLC word holding a mix action address to that action's display name. Execute insists on
 * exactly one buffered value, narrows it to a 16-bit integer and hands it to GetMixActionShowName.
 * That method fills a CacheFactory entry from every PmtMixAction row the first time its key is
 * absent, then reads the address from it. Execute failures return the text "NULL", and unmapped
 * addresses return an empty string.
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
    class MixActionName :  IMath
    {
        /// <summary>
        /// The key used for the presence check, the read and the reload alike. It differs from the
        /// MixAction key used by MixStepDataTable, so the two keep separate maps.
        /// </summary>
        private string MixActionCacheKey = "MixActionAddress";
        /// <summary>
        /// Handed back on a bad buffer length or any exception during parsing or lookup, as the
        /// text NULL rather than a null reference.
        /// </summary>
        private object NullResult = "NULL";
        /// <summary>
        /// Exactly one buffered value is required; the action address is that single word.
        /// </summary>
        private static int TotalLength = 1;

        #region IMath 成员

        public string Caption
        {
            get
            {
                // Help text: the localized caption after a tab, the common demo line, then the
                // function name after four spaces.
                StringBuilder strTmp = new StringBuilder();
                strTmp.Append("\t").AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Feeding_MixActionName_Caption")));
                strTmp.AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Demo_Text")));
                strTmp.Append("    ").Append(Name);
                return strTmp.ToString();
            }
        }

        public object Execute(string[] parameters, object[] buff, string equipBrand)
        {
            short[] st16Values = null;
            // 检查参数
            if (buff.Length != MixActionName.TotalLength)
            {
                LoggingService<MixActionName>.Error(string.Format("PLC计划列表函数Feeding_MixActionName执行异常：nodeDevice.xml中对应设备变量的长度不合法，必须len={0}!", MixActionName.TotalLength));
                return NullResult;
            }
            // 解析数据
            try
            {
                st16Values = new short[buff.Length];
                for (int ii = 0; ii < buff.Length; ii++)
                {
                    // An out-of-range or non-numeric entry makes Convert.ToInt16 throw, and the
                    // catch returns NullResult; a boxed 70000, for instance, yields "NULL".
                    st16Values[ii] = System.Convert.ToInt16(buff[ii]);
                }

                // 密炼动作名称

                string actionShowName = GetMixActionShowName(st16Values[buff.Length - 1]);

                // 返回解析数据
                return actionShowName;
            }
            catch (Exception ex)
            {
                LoggingService<MixActionName>.Error(("解析PLC计划列表异常：" + ex.Message), ex);
                return NullResult;
            }
        }

        public string Name
        {
            get
            {
                return "Feeding_MixActionName";
            }
        }

        #endregion

        public string GetMixActionShowName(int actionAddress)
        {
            // The reload runs only while the key is absent. An empty table still caches an empty
            // map, after which lookups return an empty string without querying again.
            if (!CacheFactory.Instance.ContainsKey(this.MixActionCacheKey))
            {
                CacheMixAction();
            }

            Dictionary<int, DataRow> actionList = CacheFactory.Instance.Get<Dictionary<int, DataRow>>(this.MixActionCacheKey);
            if (actionList == null)
            {
                return string.Empty;
            }

            // An address without a row yields an empty string, unlike the NULL text used for
            // failures.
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
        /// 缓存【密炼动作地址】和【密炼动作别称】
        /// 缓存PLC常数点位地址和密炼动作别称
        /// </summary>
        private void CacheMixAction()
        {
            // Clearing up front leaves the key absent when the helper or the query result is null,
            // so a later lookup retries the load.
            CacheFactory.Instance.ClearByKey(this.MixActionCacheKey);
            Dictionary<int, DataRow> actionList = new Dictionary<int, DataRow>();

            Zenrolor.Codd.Session.DbHelper dbHelper = DataSourceFactory.Instance.GetDbHelper(DataSourceFactory.MCDbType.Conn_TmpData);
            if (dbHelper == null)
            {
                LoggingService<MixActionName>.Error("缓存密炼步骤名称异常:获取数据库连接失败!");
                return;
            }
            // Unlike the action query in MixStepDataTable, this query does not filter on
            // DeleteFlag.
            string sql = @"select * from PmtMixAction ";
            DataTable dt = dbHelper.GetDataTableBySql(sql);
            if (dt != null)
            {
                // The map is stored only if a table came back; its rows are added to the local
                // dictionary afterwards.
                CacheFactory.Instance.Cache<Dictionary<int, DataRow>>(this.MixActionCacheKey, actionList);
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow r in dt.Rows)
                {
                    // A missing address takes the default 0 given to RowValue. A repeated address
                    // makes Add throw, which reaches Execute's catch and returns NullResult.
                    int actionAddress = r.RowValue<int>("ActionAddress", 0);
                    actionList.Add(actionAddress, r);
                }
            }
        }
    }
}

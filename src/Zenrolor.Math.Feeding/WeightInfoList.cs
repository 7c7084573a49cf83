/*
 * Returns a weighing list that arrives as serialized XML text in the first buffer item,
 * deserialized into a DataTable with XmlSerializer. Execute first checks that text, then checks
 * that the first parameter names an entry in Factory.Instance.AllEquips, and only then parses.
 * Each of these rejections returns the same empty NullResult table. DeserializeObject does the
 * parsing with DTD processing prohibited and no XmlResolver.
 */
using ICSharpCode.Core;
using Zenrolor.Equips;
using Zenrolor.Maths;
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Zenrolor.Math.Feeding
{
    public class WeightInfoList : IMath
    {
        #region 参数属性

        public string Name
        {
            get
            {
                return "Feeding_WeightInfoList";
            }
        }

        public string Caption
        {
            get
            {
                System.Text.StringBuilder caption = new System.Text.StringBuilder();
                caption.Append("\t").AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Feeding_Caption")));
                caption.AppendLine(StringParser.Parse(ResourceService.GetString("Zenrolor_Math_Demo_Text")));
                caption.Append("    ").Append(this.Name).AppendLine("(A1)");
                return caption.ToString();
            }
        }
        #endregion

        /// <summary>
        /// 为了防止出现异常，构建空数据集
        /// </summary>
        private object NullResult = new DataTable();

        /// <summary>
        /// 执行函数
        /// </summary>
        /// <param name="parameters">参数列表，第一个参数：设备名称</param>
        /// <returns>以数据表形式返回称量信息列表</returns>
        public object Execute(string[] parameters, object[] buff, string equipBrand)
        {
            string weightInfoList = string.Empty;
            // An empty buff, a null first item, or text that is blank after ToString all end in
            // NullResult, and this happens before the parameters are checked.
            if (buff.Length != 0 && buff[0] != null && !String.IsNullOrWhiteSpace(buff[0].ToString()))
            {
                weightInfoList = buff[0].ToString();
            }
            if (string.IsNullOrWhiteSpace(weightInfoList))
            {
                return NullResult;
            }

            //只允许第一个参数作为输入，其他采用关键字获取
            if (parameters.Length < 1)
            {
                return NullResult;
            }
            string equipName = parameters[0];
            BaseEquip equip = null;
            // An equipment name not found by TryGetValue also returns NullResult.
            if (!Factory.Instance.AllEquips.TryGetValue(equipName, out equip))
            {
                return NullResult;
            }
            DataTable weightInfoTable = new DataTable();
            try
            {
                // If parsing throws, the error is logged and the fresh empty table created above
                // is returned, which is a different object from NullResult.
                weightInfoTable = DeserializeObject<DataTable>(weightInfoList);
            }
            catch (Exception ex)
            {
                LoggingService<WeightInfoList>.Error("称量信息列表函数异常：" + ex.Message, ex);
            }

            return weightInfoTable;
        }

        /// <summary>
        /// Reads xmlString through an XmlReader with DtdProcessing.Prohibit and a null XmlResolver,
        /// so a document carrying a DTD throws instead of being processed; null or empty input
        /// gives default(T).
        /// </summary>
        private T DeserializeObject<T>(string xmlString)
        {
            if (!string.IsNullOrEmpty(xmlString))
            {
                StringReader sr = new StringReader(xmlString);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                T ret;
                using (XmlReader reader = XmlReader.Create(sr, settings))
                {
                    ret = (T)xmlSerializer.Deserialize(reader);
                }
                sr.Close();
                sr.Dispose();
                return ret;
            }
            else
            {
                return default(T);
            }
        }
    }
}

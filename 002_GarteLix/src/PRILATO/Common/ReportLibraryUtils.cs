/*
 * Stores Word formatting settings as JSON inside the document's custom XML. CustomFormatSettings
 * reads and writes a list of per-concept format items under the node name
 * AppSetting.CustomFormatNodeName. Each item's concept is an XmlQualifiedName, which
 * QNameConverter turns into a string holding the JSON of its namespace and name, so one settings
 * object round-trips through WriteToDoc and ReadFromDoc.
 */
using Logger = PRILATO.Common.Utils.Logger;
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Xml;
using NetOffice.WordApi;
using AppSetting = GarteLix.WordAddin.AppSetting;

namespace PRILATO.Common
{
    /// <summary>
    /// Encodes a qualified name as a single JSON string value whose text is itself serialized JSON
    /// of a MyQName, so the name and namespace end up nested and escaped inside the outer document.
    /// </summary>
    class QNameConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(XmlQualifiedName);
        }

        /// <summary>
        /// Expects the current token to be the string written by WriteJson; its text is parsed
        /// again as a MyQName before the qualified name is rebuilt.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var qName = JsonHelper.Deserialize<MyQName>(reader.Value.ToString());
            return new XmlQualifiedName(qName.Name, qName.Namespace);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var qName = (XmlQualifiedName) value;
            var myQName = new MyQName
            {
                Namespace = qName.Namespace,
                Name = qName.Name
            };
            writer.WriteValue(JsonHelper.Serialize(myQName));
        }

        /// <summary>
        /// Plain carrier so JsonHelper can serialize the name and namespace as ordinary properties.
        /// </summary>
        private class MyQName
        {
            public string Namespace { get; set; }

            public string Name { get; set; }
        }
    }

    /// <summary>
    /// 在Dts中保存Word的Custom格式设置
    /// </summary>
    class CustomFormatSettings
    {
        public List<CustomFormatItem> Settings { get; set; }

        /// <summary>
        /// Returns null when the node is missing or empty, and also when parsing fails, in which
        /// case the exception is logged rather than thrown.
        /// </summary>
        public static CustomFormatSettings ReadFromDoc(NetOffice.WordApi.Document wordDoc)
        {
            CustomFormatSettings setting = null;
            var mappingStr = CustomXmlHelper.LoadFromDoc(wordDoc, AppSetting.CustomFormatNodeName);
            if (!string.IsNullOrEmpty(mappingStr))
            {
                try
                {
                    setting = JsonHelper.Deserialize<CustomFormatSettings>(mappingStr);
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex);
                }
            }
            return setting;
        }

        public static void WriteToDoc(NetOffice.WordApi.Document wordDoc, CustomFormatSettings setting)
        {

            if (setting != null)
            {
                JsonHelper.Serialize(setting);
            }
            // Saves under the same node name that ReadFromDoc loads, so a later read gets back
            // this serialized text.
            CustomXmlHelper.SaveToDoc(wordDoc, AppSetting.CustomFormatNodeName, JsonHelper.Serialize(setting));
        }

        /// <summary>
        /// 单个格式设置
        /// </summary>
        internal class CustomFormatItem
        {
            /// <summary>
            /// 元素
            /// </summary>
            [JsonConverter(typeof(QNameConverter))]
            public XmlQualifiedName Concept { get; set; }

            /// <summary>
            /// 精度
            /// </summary>
            public int? Decimals { get; set; }

            /// <summary>
            /// 格式类型
            /// </summary>
            public ItemFormat? Format { get; set; }

            /// <summary>
            /// 上下文类型
            /// </summary>
            public ItemUnit? Unit { get; set; }
        }

    }
}

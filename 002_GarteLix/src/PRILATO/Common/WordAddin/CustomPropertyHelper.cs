/*
 * Reads and writes string custom document properties of a Word document through NetOffice's
 * DocumentProperties wrapper, which each call disposes when it ends.
 */
using PRILATO.Common.Utils.Logger;

namespace PRILATO.Common.WordAddin
{
    class CustomPropertyHelper
    {
        /// <summary>
        /// 获取word文档中自定义属性，若不存在则返回null
        /// </summary>
        /// <param name="wordDoc">word文档</param>
        /// <param name="propertyName">属性名称</param>
        /// <returns></returns>
        public static string TryGetCustomPropertyValue(NetOffice.WordApi.Document wordDoc, string propertyName)
        {
            // If the property collection is not a DocumentProperties, the as-cast gives null and
            // the method returns null, the same result as a missing name.
            using (var properties = wordDoc.CustomDocumentProperties as NetOffice.OfficeApi.DocumentProperties)
            {
                if (properties == null)
                {
                    return null;
                }

                foreach (var property in properties)
                {
                    // Names are compared with exact, case-sensitive string equality, and the first
                    // match wins. Its value is turned into text with ToString, so a number or date
                    // property comes back as a string.
                    if (property.Name == propertyName)
                    {
                        return property.Value.ToString();
                    }
                }
                return null;

            }

        }

        /// <summary>
        /// 设置word文档自定义属性值，若不存在则新建，若value的值为空，则表示删除该属性
        /// </summary>
        /// <param name="wordDoc">word文档</param>
        /// <param name="propertyName">属性名称</param>
        /// <param name="value">属性值</param>
        public static void TrySetCustomPropertyValue(NetOffice.WordApi.Document wordDoc, string propertyName, string value)
        {
            using (var properties = wordDoc.CustomDocumentProperties as NetOffice.OfficeApi.DocumentProperties)
            {
                if (properties == null)
                {
                    LogHelper.LogErrMsg("得不到自定义属性");
                    return;
                }
                foreach (var property in properties)
                {
                    if (property.Name == propertyName)
                    {
                        // A null or empty value deletes an existing property. For a name that is
                        // not present it does nothing, because the Add below is skipped.
                        if (string.IsNullOrEmpty(value))
                        {
                            //删除属性
                            property.Delete();
                            return;
                        }
                        property.Value = value;
                        return;
                    }
                }
                //如果所有属性中都不包含propertyName，而且值不为空
                if (!string.IsNullOrEmpty(value))
                {
                    // The Add runs only when no property had the name. It creates a string
                    // property that is not linked to document content.
                    properties.Add(propertyName, false, NetOffice.OfficeApi.Enums.MsoDocProperties.msoPropertyTypeString, value);
                }
            }
        }
    }
}

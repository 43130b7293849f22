/*
 * Converts objects to and from XML strings with XmlSerializer, using T to build the serializer in
 * both directions.
 */
using System.IO;
using System.Xml.Serialization;

namespace PRILATO.Common.Utils
{
    public class XmlSerializeHelper
    {
        /// <summary>
        /// XML序列化
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string Serialize<T>(T obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                XmlSerializer ser = new XmlSerializer(typeof(T));
                ser.Serialize(stream, obj);
                // The stream must be rewound after writing, or ReadToEnd starts at the end and
                // returns an empty string.
                stream.Position = 0;
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// XML反序列化
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static T Deserialize<T>(string str)
        {
            // A null or empty string gives default(T), for example null for a class, rather than
            // an exception.
            if (string.IsNullOrEmpty(str))
                return default(T);

            using (StringReader sr = new StringReader(str))
            {
                XmlSerializer ser = new XmlSerializer(typeof(T));
                // XML that does not match T makes XmlSerializer throw InvalidOperationException.
                T obj = (T)ser.Deserialize(sr);
                return obj;
            }
        }
    }
}

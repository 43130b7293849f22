using Newtonsoft.Json;

namespace PRILATO.Common.Utils
{
    /// <summary>JSON text of the add-in's data objects (job parameters, document maps, settings kept in documents).</summary>
    public static class JsonHelper
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

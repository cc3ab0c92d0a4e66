/*
 * Thin wrappers over Newtonsoft's JsonConvert: indented or single-line serialization, and typed
 * deserialization.
 */
using Newtonsoft.Json;

namespace Utilities
{
    /// <summary>
    /// JSON with Newtonsoft's default settings.
    /// </summary>
    public static class JSonConverter
    {
        public static string ConvertObjectToJSon(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.Indented);
        }

        public static string ConvertObjectToJSonMinimized(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.None);
        }

        public static T ConvertJSonToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

/*
 * Supplies the JSON settings for Graph data objects and an extension method that serializes any
 * object with them.
 */
using Newtonsoft.Json;

namespace Belveza.Azure.Graph
{
    /// <summary>
    /// Serializer settings for Graph DTOs
    /// </summary>
    public static class GraphSerializer
    {
        /// <summary>
        /// Settings
        /// </summary>
        public static JsonSerializerSettings GetSettings()
        {
            // A fresh settings object on each call lets a caller change it without affecting other
            // callers.
            JsonSerializerSettings s = new JsonSerializerSettings();
            // Properties that point back to an object already being written are skipped instead of
            // raising an error.
            s.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            s.DateFormatHandling = DateFormatHandling.IsoDateFormat;
            s.Formatting = Newtonsoft.Json.Formatting.Indented;
            return s;
        }

        /// <summary>
        /// Extension to serialize to json using custom settings
        /// </summary>
        /// <param name="obj">Object</param>
        public static string ToJson(this object obj)
        {
            // Available on every object through the extension syntax, so obj.ToJson() yields
            // indented ISO-dated JSON.
            return JsonConvert.SerializeObject(obj, GraphSerializer.GetSettings());
        }
    }
}

using Newtonsoft.Json;

namespace Belveza.Azure.Graph
{
    public static class GraphSerializer
    {
        public static JsonSerializerSettings GetSettings()
        {
            JsonSerializerSettings rr = new JsonSerializerSettings();
            rr.ReferenceLoopHandling=ReferenceLoopHandling.Ignore;
            rr.DateFormatHandling = DateFormatHandling.IsoDateFormat;
            rr.Formatting = Formatting.Indented;
            return rr;
        }
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj, GetSettings());
        }
    }
}

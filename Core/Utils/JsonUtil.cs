using Newtonsoft.Json;

namespace Core.Utils
{
    /// <summary>Newtonsoft.Json ("_NJ") serialization.</summary>
    public static class JsonUtil
    {
        public static T DeserializeObject<T>(string json) => string.IsNullOrWhiteSpace(json) ? default : JsonConvert.DeserializeObject<T>(json);

        public static string SerializeObjectToJson_NJ(this object value) => JsonConvert.SerializeObject(value, Formatting.Indented);

        public static T DeserializeObjectFromJson_NJ<T>(this string json) => JsonConvert.DeserializeObject<T>(json);
    }
}

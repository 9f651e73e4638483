// Stand-in for the FastDeepCloner package (not served here): Clone by properties, the one member called.
using Newtonsoft.Json;

namespace FastDeepCloner
{
    public enum FieldType
    {
        PropertyInfo
    }

    public static class DeepCloner
    {
        /// <summary>
        /// A deep copy made through the public properties.
        /// </summary>
        public static T Clone<T>(this T item, FieldType fieldType) =>
            JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(item));
    }
}

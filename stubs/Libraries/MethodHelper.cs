// Stand-in for the EntityWorker.Core package (not served here): MethodHelper.ConvertValue, the one member called.
using System;
using System.Globalization;

namespace EntityWorker.Core.Helper
{
    public static class MethodHelper
    {
        /// <summary>
        /// Converts a value to T, invariant culture; null or blank gives T's default.
        /// </summary>
        public static T ConvertValue<T>(this object value)
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value == null || (value is string text && string.IsNullOrWhiteSpace(text)))
                return default(T);
            if (type.IsEnum)
                return (T)Enum.Parse(type, value.ToString(), true);
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

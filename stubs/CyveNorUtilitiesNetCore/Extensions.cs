// Stand-in for the maker's utility library CyveNorUtilitiesNetCore, which no registry serves:
// only the extension methods that SyreRa calls.
using System.Globalization;

namespace CyveNorUtilitiesNetCore.Extensions
{
    public static class Extensions
    {
        /// <summary>True when the text is a number.</summary>
        public static bool IsNumeric(this string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>The integer value of a numeric text.</summary>
        public static int ToInt(this string value)
        {
            return (int)double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>The value of the object's public property of that name, null when it has none.</summary>
        public static object GetPropertyValue(this object obj, string propertyName)
        {
            return obj.GetType().GetProperty(propertyName)?.GetValue(obj);
        }
    }
}

using RenvoVel.Helpers;

namespace RenvoVel.Generics
{
    internal static class StringExtensions
    {
        /// <summary>
        /// The localized string for this resource key, as ResourcesHelper.Get.
        /// </summary>
        internal static string Get(this string key)
        {
            return ResourcesHelper.Get(key);
        }

        /// <summary>
        /// The number in this text, as ConverterHelper.ToDouble; null when it is not a number.
        /// </summary>
        internal static double? ToDouble(this string text)
        {
            return ConverterHelper.ToDouble(text);
        }
    }
}

// Localization.GetText and Localization.ConvertInt in extension form: "ID".GetText(), 1200.ConvertInt().
namespace QuameVio.Frameworks.Localization
{
    public static class LocalizationExtensions
    {
        /// <summary>
        /// Adds no fallback or checks of its own; what an unknown or null id gives is whatever
        /// Localization.GetText returns.
        /// </summary>
        public static string GetText(this string id)
        {
            return Localization.GetText(id);
        }

        /// <summary>
        /// Formatting of the number is left wholly to Localization.ConvertInt.
        /// </summary>
        public static string ConvertInt(this int amount)
        {
            return Localization.ConvertInt(amount);
        }
    }
}

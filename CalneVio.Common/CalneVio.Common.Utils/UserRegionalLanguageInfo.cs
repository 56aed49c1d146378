using System.Globalization;

namespace CalneVio.Common.Utils
{
    /// <summary>The user's own regional format, kept before the program switches to the installer's language.</summary>
    public static class UserRegionalLanguageInfo
    {
        public static CultureInfo RegionalLanguageInfo { get; set; }
    }
}

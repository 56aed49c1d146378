/*
 * Names the Windows locale IDs the installer can run in, so that code can use a name where a
 * numeric LCID is needed.
 */
namespace CalneVio.Common.Constants.LanguageCodes
{
    /// <summary>
    /// The languages (LCIDs) that the installer offers.
    /// </summary>
    public enum InstallerLanguageCodes
    {
        Arabic = 1025,
        Catalan = 1027,
        ChineseTraditional = 1028,
        Czech = 1029,
        Danish = 1030,
        German = 1031,
        Greek = 1032,
        /// <summary>
        /// (int)EnglishUS is 1033, but the enum's ToString gives "EnglishUS". Code that compares
        /// against LCID text must format the int value.
        /// </summary>
        EnglishUS = 1033,
        Spanish = 1034,
        Finnish = 1035,
        French = 1036,
        Hebrew = 1037,
        Hungarian = 1038,
        Italian = 1040,
        Japanese = 1041,
        Korean = 1042,
        Dutch = 1043,
        Norwegian = 1044,
        Polish = 1045,
        PortugueseBrazil = 1046,
        Romanian = 1048,
        Russian = 1049,
        Croatian = 1050,
        Swedish = 1053,
        Thai = 1054,
        Turkish = 1055,
        Indonesian = 1057,
        Vietnamese = 1066,
        Basque = 1069,
        Afrikaans = 1078,
        Hindi = 1081,
        Malay = 1086,
        Galician = 1110,
        ChineseSimplified = 2052,
        EnglishUK = 2057,
        Portuguese = 2070
    }
}

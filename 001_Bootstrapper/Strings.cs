/*
 * Builds one flat name-to-text table of user interface strings from XML resource text and exposes
 * each entry as a static property. The static constructor loads the neutral set, then English
 * (1033), then the set for the current UI culture. Each load overwrites keys it repeats, so the
 * most specific language wins and any gaps fall back to earlier loads. LoadStringsForLCID can be
 * called again later to switch language, and the properties read the table on every access, so
 * they reflect the latest load.
 */
using System;
 using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Threading;
using System.Resources;
using Bootstrapper.Resources;
namespace Bootstrapper
{
    /// <summary>
    /// This class manages language resources for Bootstrapper. If a
    /// language does not have resources, we fall back by first using
    /// the resources in Resources/Strings_1033.xml (English) and if that
    /// fails, Resources/StringsNeutral.xml (international).  A default lcid of 1033 is used.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Substituted into the Error_InstallerOutOfDate text as its {0} placeholder.
        /// </summary>
        public const string BlendVanityUrl = "http://www.vendor.example/blend";

        /// <summary>
        /// Shared by every load and property; keys are the data names from the XML, and a later
        /// load replaces the value of any key it repeats. It has no locking.
        /// </summary>
        private static Dictionary<string, string> m_values;

        /// <summary>
        /// Runs once before the first member is used, so any property can be read without an
        /// explicit load call.
        /// </summary>
        static Strings()
        {
            m_values = new Dictionary<string, string>();
            // Neutral goes first, so it is the last resort for any key the later sets lack.
            LoadStrings(Resources.Resources.StringsNeutral);
            // English is loaded unconditionally before the locale set, so keys absent from the
            // locale keep their English text.
            LoadStrings(Resources.Resources.Strings_1033);

            // For an English UI this loads the 1033 data a second time, which only rewrites the
            // same values.
            LoadStringsForLCID(System.Threading.Thread.CurrentThread.CurrentUICulture.LCID);
        }

        /// <summary>
        /// Maps a Windows locale identifier to the raw XML text of its string resource; only the
        /// identifiers listed below have their own set.
        /// </summary>
        public static string GetLanguageDataForLCID(int lcid)
        {
            // Only exact values match; any other identifier, including 1033 itself, falls through
            // to the English default below.
            switch (lcid)
            {

                case 1025: return Resources.Resources.Strings_1025;
                case 1027: return Resources.Resources.Strings_1027;
                case 1028: return Resources.Resources.Strings_1028;
                case 1029: return Resources.Resources.Strings_1029;
                case 1030: return Resources.Resources.Strings_1030;
                case 1031: return Resources.Resources.Strings_1031;
                case 1032: return Resources.Resources.Strings_1032;
                case 1034: return Resources.Resources.Strings_1034;
                case 1035: return Resources.Resources.Strings_1035;
                case 1036: return Resources.Resources.Strings_1036;
                case 1037: return Resources.Resources.Strings_1037;
                case 1038: return Resources.Resources.Strings_1038;
                case 1040: return Resources.Resources.Strings_1040;
                case 1041: return Resources.Resources.Strings_1041;
                case 1042: return Resources.Resources.Strings_1042;
                case 1043: return Resources.Resources.Strings_1043;
                case 1044: return Resources.Resources.Strings_1044;
                case 1045: return Resources.Resources.Strings_1045;
                case 1046: return Resources.Resources.Strings_1046;
                case 1048: return Resources.Resources.Strings_1048;
                case 1049: return Resources.Resources.Strings_1049;
                case 1050: return Resources.Resources.Strings_1050;
                case 1053: return Resources.Resources.Strings_1053;
                case 1054: return Resources.Resources.Strings_1054;
                case 1055: return Resources.Resources.Strings_1055;
                case 1057: return Resources.Resources.Strings_1057;
                case 1066: return Resources.Resources.Strings_1066;
                case 1069: return Resources.Resources.Strings_1069;
                case 1078: return Resources.Resources.Strings_1078;
                case 1081: return Resources.Resources.Strings_1081;
                case 1086: return Resources.Resources.Strings_1086;
                case 1110: return Resources.Resources.Strings_1110;
                case 2052: return Resources.Resources.Strings_2052;
                case 2057: return Resources.Resources.Strings_2057;
                case 2070: return Resources.Resources.Strings_2070;
            }

            // The default is English (US)
            return Resources.Resources.Strings_1033;
        }

        /// <summary>
        /// Overlays one locale's strings onto the current table without clearing it, so switching
        /// from one non-English locale to another leaves keys the second lacks holding the first
        /// one's text.
        /// </summary>
        public static void LoadStringsForLCID(int lcid)
        {
            LoadStrings(GetLanguageDataForLCID(lcid));

            // The test is on the identifier, not on which data was loaded: for 3082, which is not
            // listed, English data is loaded yet the privileges message is still replaced.
            // Error_Copying must already be in the table, or the indexer throws
            // KeyNotFoundException.
            if (lcid != 1033)
            {
                // This string is not maintained for non-English locales, so use the localized copying error instead.
                m_values["Error_InsufficientPrivileges"] = m_values["Error_Copying"];
            }
        }

        /// <summary>
        /// Parses one resource text and copies each data entry into the table, so it can be called
        /// repeatedly to layer sets.
        /// </summary>
        public static void LoadStrings(string xmlData)
        {
            // Reading through a StringReader lets the XML come straight from the resource string
            // without a file.
            using (StringReader sr = new StringReader(xmlData))
            {
                // XDocument.Load throws XmlException on text that is not well-formed; during the
                // static constructor that makes every later use of the class throw
                // TypeInitializationException.
                XDocument xmlDoc = XDocument.Load(sr);

                // The top element must be named root; otherwise root is null and the loop below
                // throws.
                XElement root = xmlDoc.Elements("root").FirstOrDefault();

                // Each data element needs a name attribute and a value child, or the line below
                // throws NullReferenceException; a repeated name within one text overwrites, so
                // its last occurrence wins.
                foreach (var data in root.Elements("data"))
                {
                    // The value is taken as element text, so any markup inside value is flattened
                    // to its text content.
                    m_values[data.Attribute("name").Value] = data.Element("value").Value;
                }
            }
        }

/// <summary>
/// Each property reads the table on every call and throws KeyNotFoundException if no loaded set
/// defined that name.
/// </summary>
public static string Language_1025 { get { return m_values["Language_1025"]; } }
public static string Language_1027 { get { return m_values["Language_1027"]; } }
public static string Language_1028 { get { return m_values["Language_1028"]; } }
public static string Language_1029 { get { return m_values["Language_1029"]; } }
public static string Language_1030 { get { return m_values["Language_1030"]; } }
public static string Language_1031 { get { return m_values["Language_1031"]; } }
public static string Language_1032 { get { return m_values["Language_1032"]; } }
public static string Language_1033 { get { return m_values["Language_1033"]; } }
public static string Language_1034 { get { return m_values["Language_1034"]; } }
public static string Language_1035 { get { return m_values["Language_1035"]; } }
public static string Language_1036 { get { return m_values["Language_1036"]; } }
public static string Language_1037 { get { return m_values["Language_1037"]; } }
public static string Language_1038 { get { return m_values["Language_1038"]; } }
public static string Language_1040 { get { return m_values["Language_1040"]; } }
public static string Language_1041 { get { return m_values["Language_1041"]; } }
public static string Language_1042 { get { return m_values["Language_1042"]; } }
public static string Language_1043 { get { return m_values["Language_1043"]; } }
public static string Language_1044 { get { return m_values["Language_1044"]; } }
public static string Language_1045 { get { return m_values["Language_1045"]; } }
public static string Language_1046 { get { return m_values["Language_1046"]; } }
public static string Language_1048 { get { return m_values["Language_1048"]; } }
public static string Language_1049 { get { return m_values["Language_1049"]; } }
public static string Language_1050 { get { return m_values["Language_1050"]; } }
public static string Language_1053 { get { return m_values["Language_1053"]; } }
public static string Language_1054 { get { return m_values["Language_1054"]; } }
public static string Language_1055 { get { return m_values["Language_1055"]; } }
public static string Language_1057 { get { return m_values["Language_1057"]; } }
public static string Language_1066 { get { return m_values["Language_1066"]; } }
public static string Language_1069 { get { return m_values["Language_1069"]; } }
public static string Language_1078 { get { return m_values["Language_1078"]; } }
public static string Language_1081 { get { return m_values["Language_1081"]; } }
public static string Language_1086 { get { return m_values["Language_1086"]; } }
public static string Language_1110 { get { return m_values["Language_1110"]; } }
public static string Language_2052 { get { return m_values["Language_2052"]; } }
public static string Language_2057 { get { return m_values["Language_2057"]; } }
public static string Language_2070 { get { return m_values["Language_2070"]; } }
        /// <summary>
        /// Button captions follow the same pattern, so their text follows any later
        /// LoadStringsForLCID call.
        /// </summary>
        public static string Button_OK { get { return m_values["Button_OK"]; } }
        public static string Button_Cancel { get { return m_values["Button_Cancel"]; } }
        public static string Button_Close { get { return m_values["Button_Close"]; } }
        public static string Button_Accept { get { return m_values["Button_Accept"]; } }
        public static string Button_Decline { get { return m_values["Button_Decline"]; } }
        public static string Button_RestartNow { get { return m_values["Button_RestartNow"]; } }
        public static string Button_RestartLater { get { return m_values["Button_RestartLater"]; } }
        public static string DlgLanguageSelection_Message { get { return m_values["DlgLanguageSelection_Message"]; } }
        public static string InstallView_Title { get { return m_values["InstallView_Title"]; } }
        public static string InstallView_Description { get { return m_values["InstallView_Description"]; } }
        public static string MainCaption { get { return m_values["MainCaption"]; } }
        public static string InstallView_BlendFeature { get { return m_values["InstallView_BlendFeature"]; } }
        public static string InstallView_BlendFeatureDesc { get { return m_values["InstallView_BlendFeatureDesc"]; } }
        public static string InstallView_LinkFeature { get { return m_values["InstallView_LinkFeature"]; } }
        public static string InstallView_LinkFeatureDesc { get { return m_values["InstallView_LinkFeatureDesc"]; } }
        public static string InstallView_DriverFeature { get { return m_values["InstallView_DriverFeature"]; } }
        public static string InstallView_DriverFeatureDesc { get { return m_values["InstallView_DriverFeatureDesc"]; } }
        public static string FeatureState_UpToDate { get { return m_values["FeatureState_UpToDate"]; } }
        public static string FeatureState_Update { get { return m_values["FeatureState_Update"]; } }
        public static string FeatureState_Install { get { return m_values["FeatureState_Install"]; } }
        public static string FeatureState_Uninstall { get { return m_values["FeatureState_Uninstall"]; } }
        public static string FeatureState_OSUnsupported { get { return m_values["FeatureState_OSUnsupported"]; } }
        public static string Button_Install { get { return m_values["Button_Install"]; } }
        public static string Button_Uninstall { get { return m_values["Button_Uninstall"]; } }
        public static string PackageName_Blend { get { return m_values["PackageName_Blend"]; } }
        public static string PackageName_Link { get { return m_values["PackageName_Link"]; } }
        public static string PackageName_Drivers { get { return m_values["PackageName_Drivers"]; } }
        public static string Progress_Installing { get { return m_values["Progress_Installing"]; } }
        public static string Progress_Uninstalling { get { return m_values["Progress_Uninstalling"]; } }
        public static string Progress_Rollback { get { return m_values["Progress_Rollback"]; } }
        public static string FinishView_Caption_Install { get { return m_values["FinishView_Caption_Install"]; } }
        public static string FinishView_Caption_Uninstall { get { return m_values["FinishView_Caption_Uninstall"]; } }
        /// <summary>
        /// The only property that formats its value: the stored text goes through String.Format
        /// with BlendVanityUrl, so braces in a translation must form valid placeholders or
        /// FormatException is thrown.
        /// </summary>
        public static string Error_InstallerOutOfDate { get { return String.Format(m_values["Error_InstallerOutOfDate"], BlendVanityUrl); } }
        public static string Error_InstallerAcquireFailed { get { return m_values["Error_InstallerAcquireFailed"]; } }
        public static string Progress_Acquiring { get { return m_values["Progress_Acquiring"]; } }
        public static string RestartRequired { get { return m_values["RestartRequired"]; } }
        public static string Error_Header_Install { get { return m_values["Error_Header_Install"]; } }
        public static string Error_Header_Uninstall { get { return m_values["Error_Header_Uninstall"]; } }
        public static string Error_Copying { get { return m_values["Error_Copying"]; } }
        public static string Error_OtherInstallRunning { get { return m_values["Error_OtherInstallRunning"]; } }
        public static string Error_InsufficientDiskSpace { get { return m_values["Error_InsufficientDiskSpace"]; } }
        /// <summary>
        /// After a load for any identifier other than 1033, this returns the Error_Copying text
        /// copied in by LoadStringsForLCID.
        /// </summary>
        public static string Error_InsufficientPrivileges { get { return m_values["Error_InsufficientPrivileges"]; } }
        public static string Error_NewerProduct { get { return m_values["Error_NewerProduct"]; } }
        public static string Error_Cancelled { get { return m_values["Error_Cancelled"]; } }
        public static string UninstallView_Message { get { return m_values["UninstallView_Message"]; } }
        public static string CloseApplicationPrompt_Message { get { return m_values["CloseApplicationPrompt_Message"]; } }
        public static string Error_RebootWasRequired { get { return m_values["Error_RebootWasRequired"]; } }
        public static string FinishView_Caption_Generic { get { return m_values["FinishView_Caption_Generic"]; } }
        public static string EULA_Title { get { return m_values["EULA_Title"]; } }
        public static string EULA_CCL { get { return m_values["EULA_CCL"]; } }
        public static string EULA_Dropdown { get { return m_values["EULA_Dropdown"]; } }
        public static string Error_OldBlendDetected { get { return m_values["Error_OldBlendDetected"]; } }
        public static string Error_Generic { get { return m_values["Error_Generic"]; } }
        /// <summary>
        /// Returned unformatted, unlike Error_InstallerOutOfDate, so any placeholders in it stay in
        /// the string.
        /// </summary>
        public static string Error_GenericWithCode { get { return m_values["Error_GenericWithCode"]; } }

    }
}

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using CalneVio.Shell.Resources;

namespace CalneVio.Shell.Model
{
    /// <summary>
    /// Exception for validating display name
    /// </summary>
    public class DisplayNameValidationErrorException : Exception
    {
        /// <summary>
        /// Error message to be displayed on UI for the display name
        /// </summary>
        public string UIMessage { get; set; }

        /// <summary>
        /// message is the technical text for exceptions and logs; uiMessage is the localized text
        /// shown to the user.
        /// </summary>
        public DisplayNameValidationErrorException(string message, string uiMessage)
            : base(message)
        {
            UIMessage = uiMessage;
        }
    }

    /// <summary>
    /// Helper functions for validating the display name
    /// </summary>
    public static class DisplayNameValidation
    {
        /// <summary>
        /// Maximum length of the display name
        /// </summary>
        /// <param name="validationType">Validation rule type</param>
        /// <returns>Maximum length</returns>
        /// <remarks>
        /// Used to automatically restrict the maximum input for the display name.
        /// </remarks>
        public static int GetMaxLength(DisplayNameValidationType validationType)
        {            
            // Device names are capped at 15 characters. Desktop, and any value not listed, gets
            // 20.
            switch (validationType)
            {
                case DisplayNameValidationType.Device:
                    return 15;
                case DisplayNameValidationType.Desktop:
                default:
                    return 20;
            }            
        }

        /// <summary>
        /// Validate the display name
        /// </summary>
        /// <param name="validationType">Validation rule type</param>
        /// <param name="name">Display name to be validated</param>
        /// <param name="testPartialName">If true, the display name to be validated is in changing process.
        /// We don't want it to complain about empty name. It needs to allow user to erase existing
        /// content to and rewrite so we only throw exception for the unallowed characters and maximum length. </param>
        /// <returns>Null if valid</returns>
        public static DisplayNameValidationErrorException ValidateDisplayName(DisplayNameValidationType validationType, string name, bool testPartialName)
        {
            // Any value other than Device gets the desktop rules, matching the fallback in
            // GetMaxLength.
            switch (validationType)
            {
                case DisplayNameValidationType.Device:
                    return ValidateDeviceDisplayName(name, testPartialName);
                case DisplayNameValidationType.Desktop:
                default:
                    return ValidateDesktopDisplayName(name, testPartialName);
            }
        }

        /// <summary>
        /// Correct the display name to satisfy the validation rule of the specific validation rule type
        /// </summary>
        /// <param name="validationType">Validation rule type</param>
        /// <param name="name">Display name to be corrected</param>
        /// <param name="backup">Backup name, returned if the display name can't be corrected.
        /// </param>
        /// <returns>
        /// Corrected display name. 
        /// </returns>
        public static string CorrectDisplayName(DisplayNameValidationType validationType, string name, string backup)
        {
            switch (validationType)
            {
                case DisplayNameValidationType.Device:
                    return CorrectDeviceDisplayName(name, backup);
                case DisplayNameValidationType.Desktop:
                default:
                    return CorrectDesktopDisplayName(name, backup);
            }
        }

        #region For Desktop

        /// <summary>
        /// Validate the desktop display name
        /// </summary>
        /// <param name="name">Display name to be validated</param>
        /// <param name="testPartialName">If true, the display name to be validated is in changing process.
        /// We don't want it to complain about empty name. It needs to allow user to erase existing
        /// content to and rewrite so we only throw exception for the unallowed characters and maximum length. </param>
        /// <returns>Null if valid</returns>
        public static DisplayNameValidationErrorException ValidateDesktopDisplayName(string name, bool testPartialName)
        {
            // Null counts as empty. While the user is still editing, an empty name is accepted and
            // no other check runs.
            if (string.IsNullOrEmpty(name))
            {
                if (!testPartialName)
                {
                    return new DisplayNameValidationErrorException("Empty display name", Language.ErrorEmptyDesktopName);
                }
                else
                {
                    return null;
                }
            }
            // Maximum length
            int maxLength = GetMaxLength(DisplayNameValidationType.Desktop);
            // Length is checked before characters, so an over-long name with bad characters is
            // reported as too long. Both errors show the same UI message.
            if (name.Length > maxLength)
            {
                return new DisplayNameValidationErrorException("Name too long", Language.ErrorInvalidDesktopName);
            }

            // Invalid characters
            // Note: Desktop name is meant to be in NetBIOS format, but we're going to use it as file name instead
            // So it has to be valid as a file name
            char[] invalidChars = Path.GetInvalidFileNameChars();
            // Spaces and other characters allowed in file names pass. Only characters in
            // Path.GetInvalidFileNameChars are rejected.
            if (name.Any(x => invalidChars.Contains(x)))
            {
                return new DisplayNameValidationErrorException("Contains invalid characters", Language.ErrorInvalidDesktopName);
            }

            return null;
        }

        /// <summary>
        /// Correct the desktop display name
        /// </summary>
        /// <param name="name">Display name to be corrected</param>
        /// <returns>Corrected name from the input</returns>
        public static string CorrectDesktopDisplayName(string name, string backup)
        {
            // Backup if empty string
            if (string.IsNullOrWhiteSpace(name))
            {
                // The backup is returned as given, without validation.
                return backup;
            }

            string correctedName = "";
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            foreach (char c in name)
            {
                // Remove invalid chars
                if (!invalidFileNameChars.Contains(c))
                {
                    correctedName += c;
                }
            }

            // Removing the invalid characters can leave nothing usable. For example, "<>|" becomes
            // "", so the backup is used.
            if (string.IsNullOrWhiteSpace(correctedName))
            {
                return backup;
            }

            int maxLength = GetMaxLength(DisplayNameValidationType.Desktop);
            if (correctedName.Length > maxLength)
            {
                // Truncation happens before Trim, so a 25-character name is cut to 20 characters
                // and then trimmed. The result can be shorter than 20.
                correctedName = correctedName.Substring(0, maxLength);
            }

            return correctedName.Trim(); ;
        }


        #endregion

        #region For Device

        /// <summary>
        /// Device name blacklist. This is some Windows' device names which cannot be used as a file name.
        /// </summary>
        public static string[] BlacklistedDeviceNames = new string[] { "con", "prn", "aux", "clock$", "nul", 
            "com1", "lpt1", "lpt2", "lpt3", "com2", "com3", "com4" };

        /// <summary>
        /// Validate the device name
        /// </summary>
        /// <param name="name">Device name to be validated</param>
        /// <param name="testPartialName">If true, the device name to be validated is in changing process.
        /// We don't want it to complain about empty name. It needs to allow user to erase existing
        /// content to and rewrite so we only throw exception for the unallowed characters and maximum length. </param>
        /// <returns>Null if valid</returns>
        public static DisplayNameValidationErrorException ValidateDeviceDisplayName(string name, bool testPartialName)
        {
            // As for desktop names, an empty name passes while editing, and no further checks run.
            if (string.IsNullOrEmpty(name))
            {
                if (!testPartialName)
                {
                    return new DisplayNameValidationErrorException("Empty name", Language.ErrorEmptyDeviceName);
                }
                else
                {
                    return null;
                }
            }

            // Check for unallowed characters - letters, digits, and '-'
            if (name.Any(c => !char.IsLetterOrDigit(c) && c != '-'))
            {
                // char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII ones.
                return new DisplayNameValidationErrorException("Contains invalid characters", Language.ErrorInvalidDeviceName);
            }

            // Check for maximum length
            int maxLength = GetMaxLength(DisplayNameValidationType.Device);
            // Here characters are checked before length, so a long name with a bad character
            // reports invalid characters.
            if (name.Length > maxLength)
            {
                return new DisplayNameValidationErrorException("Name too long", Language.ErrorInvalidDeviceName);
            }

            // Validate it as DNS name although it is saved to registry without any changes
            if (!testPartialName)
            {
                // DNS Name can't start or end with '-' (hyphen)
                if (name.StartsWith("-") || name.EndsWith("-"))
                {
                    // Only checked for a finished name, because a name being typed may end in '-'
                    // for a moment, as in "my-" on the way to "my-pc".
                    return new DisplayNameValidationErrorException("Not legal DNS name", Language.ErrorInvalidDeviceName);
                }
            }

            // Blacklisted names
            // Some are Windows' device names which cannot be used as a file name.
            if (!testPartialName && BlacklistedDeviceNames.Contains(name.ToLower()))
            {
                // Entries in the list are lowercase, so the name is lowered before lookup. Only
                // complete names are checked, so typing "con" on the way to "console" is not
                // rejected.
                return new DisplayNameValidationErrorException("Blakclisted name", Language.ErrorInvalidDeviceName);
            }

            return null;
        }

        /// <summary>
        /// Correct the input to satisfy the validation rule for dev
        /// </summary>
        /// <param name="name">Device name to be corrected</param>
        /// <param name="backup">Backup name if correction failed</param>
        /// <returns>Corrected display name</returns>
        public static string CorrectDeviceDisplayName(string name, string backup)
        {
            // Backup if empty string
            if (string.IsNullOrWhiteSpace(name))
            {
                // The backup is returned as given, without validation.
                return backup;
            }

            // Windows device names (con, nul, etc.) cannot be used as a file name
            if (BlacklistedDeviceNames.Contains(name.ToLower()))
            {
                // Checked again after correction, because replacing and stripping hyphens can
                // produce a listed name. For example, "-con-" becomes "con".
                return backup;
            }


            // Replace invalid characters in device name with '-'
            string correctedName = "";
            foreach (char c in name)
            {
                // Is letter, digit or '-'
                if (char.IsLetterOrDigit(c) || c == '-')
                {
                    // Each invalid character, whitespace included, becomes one '-'. For example,
                    // "my pc!" becomes "my-pc-" and, after stripping, "my-pc". Runs such as "a  b"
                    // give "a--b".
                    correctedName += c;
                }
                else
                {
                    // Replace any invalid character by '-'
                    correctedName += '-';
                }
            }

            correctedName = correctedName.Trim();

            // Remove leading '-'s
            while (correctedName.StartsWith("-"))
            {
                // Leading and trailing hyphens break the DNS rule checked by
                // ValidateDeviceDisplayName. For example, "%%%" becomes "---" and then "".
                correctedName = correctedName.Substring(1);
            }

            // Remove following '-'s
            while (correctedName.EndsWith("-"))
            {
                correctedName = correctedName.Substring(0, correctedName.Length - 1);
            }

            // Backup when the result is an empty string (for example, when the device name consists of only invalid characters
            // e.g., %%%)
            if (string.IsNullOrWhiteSpace(correctedName) || BlacklistedDeviceNames.Contains(correctedName.ToLower()))
            {
                // This covers both an empty result and a result that matches a listed device name.
                return backup;
            }

            int maxLength = GetMaxLength(DisplayNameValidationType.Device);
            if (correctedName.Length > maxLength)
            {
                // The cut can land just after a '-', so trailing hyphens are trimmed again. For
                // example, "abcdefghijklmn-x" (16 characters) is cut to "abcdefghijklmn-" and
                // becomes "abcdefghijklmn" (14 characters).
                correctedName = correctedName.Substring(0, maxLength).TrimEnd('-');
            }

            return correctedName;
        }

        #endregion
    }

    /// <summary>
    /// Converts the validation type to the maximum length of the display name.
    /// </summary>
    public class NameValidationMaxLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be a boxed DisplayNameValidationType. Unboxing any other type throws
            // InvalidCastException, and null throws NullReferenceException.
            return DisplayNameValidation.GetMaxLength((DisplayNameValidationType) value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way binding only.
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// When whether we're in edit mode or has any invalid input determines the visibility of pen.
    /// </summary>
    public class NameEditPenVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// PenShape.Visibility = inEditMode && HasInvalidInput ? visible : collapased
        /// </summary>
        /// <param name="values">inEditMode, noInvalidInput</param>
        /// <param name="targetTypes">No use</param>
        /// <param name="parameter">No use</param>
        /// <param name="culture">No use</param>
        /// <returns>Either collapsed or visible</returns>
        public object Convert(object[] values, Type targetType, object parameter,
            CultureInfo culture)
        {
            // A missing edit flag is treated as not editing.
            if (values[0] == null)
            {
                return Visibility.Collapsed;
            }

            bool inEditMode = (bool) values[0];

            if (!inEditMode)
            {
                return Visibility.Collapsed;
            }

            // While editing, an unknown validity state counts as invalid, so the pen is shown.
            if (values[1] == null)
            {
                return Visibility.Visible;
            }

            bool noInvalidInput = (bool) values[1];

            // The pen shows only in edit mode with invalid input.
            if (noInvalidInput)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}

/*
 * Presents a modal list of language choices and reports the one picked. The constructor builds a
 * fixed table of options, each pairing a numeric code with an ISO tag and a display name from the
 * Strings resources. It sorts the table by ISO tag and preselects code "1033", then loads the XAML
 * and makes the window its own data context, so bindings reach AvailableLanguages,
 * SelectedLanguage and OKCommand. Selection changes raise PropertyChanged, and OKCommand ends the
 * dialog with a true result.
 */
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Bootstrapper
{
    /// <summary>
    /// Interaction logic for DlgLanguageSelection.xaml
    /// </summary>
    public partial class DlgLanguageSelection : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for SelectedLanguage; it stays null if no option with code "1033" exists.
        /// </summary>
        private LanguageOption m_selectedLanguage;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Filled once in the constructor and ordered by IsoCode, not by Code, so "af-za" comes
        /// first and "zh-tw" last.
        /// </summary>
        public List<LanguageOption> AvailableLanguages { get; private set; }
        public LanguageOption SelectedLanguage
        {
            get
            {
                return m_selectedLanguage;
            }
            set
            {
                // Reference comparison, so re-assigning the same option object raises no
                // notification.
                if (m_selectedLanguage == value) return;
                m_selectedLanguage = value;
                this.RaisePropertyChanged("SelectedLanguage");
            }
        }

        public ICommand OKCommand { get; private set; }

        private void InitializeCommands()
        {
            this.OKCommand = new CommandBase((p) =>
            {
                // WPF only accepts a DialogResult when the window was opened with ShowDialog, and
                // the caller of ShowDialog then receives true.
                this.DialogResult = true;
                this.Close();
            });
        }

        public DlgLanguageSelection()
        {
            // Each entry's display name is read from the Strings resource named after its numeric
            // code, so adding a language needs a matching resource entry.
            var langs = new List<LanguageOption>() 
            {
                new LanguageOption() { Code = "1025", IsoCode = "ar", DisplayName = Strings.Language_1025 },
                new LanguageOption() { Code = "1027", IsoCode = "ca-es", DisplayName = Strings.Language_1027 },
                new LanguageOption() { Code = "1028", IsoCode = "zh-tw", DisplayName = Strings.Language_1028 },
                new LanguageOption() { Code = "1029", IsoCode = "cs", DisplayName = Strings.Language_1029 },
                new LanguageOption() { Code = "1030", IsoCode = "da-dk", DisplayName = Strings.Language_1030 },
                new LanguageOption() { Code = "1031", IsoCode = "de", DisplayName = Strings.Language_1031 },
                new LanguageOption() { Code = "1032", IsoCode = "el", DisplayName = Strings.Language_1032 },
                new LanguageOption() { Code = "1033", IsoCode = "en-us", DisplayName = Strings.Language_1033 },
                new LanguageOption() { Code = "1034", IsoCode = "es", DisplayName = Strings.Language_1034 },
                new LanguageOption() { Code = "1035", IsoCode = "fi-fi", DisplayName = Strings.Language_1035 },
                new LanguageOption() { Code = "1036", IsoCode = "fr", DisplayName = Strings.Language_1036 },
                new LanguageOption() { Code = "1037", IsoCode = "he", DisplayName = Strings.Language_1037 },
                new LanguageOption() { Code = "1038", IsoCode = "hu", DisplayName = Strings.Language_1038 },
                new LanguageOption() { Code = "1040", IsoCode = "it", DisplayName = Strings.Language_1040 },
                new LanguageOption() { Code = "1041", IsoCode = "ja", DisplayName = Strings.Language_1041 },
                new LanguageOption() { Code = "1042", IsoCode = "ko", DisplayName = Strings.Language_1042 },
                new LanguageOption() { Code = "1043", IsoCode = "nl", DisplayName = Strings.Language_1043 },
                new LanguageOption() { Code = "1044", IsoCode = "nb-no", DisplayName = Strings.Language_1044 },
                new LanguageOption() { Code = "1045", IsoCode = "pl", DisplayName = Strings.Language_1045 },
                new LanguageOption() { Code = "1046", IsoCode = "pt-br", DisplayName = Strings.Language_1046 },
                new LanguageOption() { Code = "1048", IsoCode = "ro-ro", DisplayName = Strings.Language_1048 },
                new LanguageOption() { Code = "1049", IsoCode = "ru", DisplayName = Strings.Language_1049 },
                new LanguageOption() { Code = "1050", IsoCode = "hr-hr", DisplayName = Strings.Language_1050 },
                new LanguageOption() { Code = "1053", IsoCode = "sv-se", DisplayName = Strings.Language_1053 },
                new LanguageOption() { Code = "1054", IsoCode = "th-th", DisplayName = Strings.Language_1054 },
                new LanguageOption() { Code = "1055", IsoCode = "tr", DisplayName = Strings.Language_1055 },
                new LanguageOption() { Code = "1057", IsoCode = "id", DisplayName = Strings.Language_1057 },
                new LanguageOption() { Code = "1066", IsoCode = "vi-vn", DisplayName = Strings.Language_1066 },
                new LanguageOption() { Code = "1069", IsoCode = "eu-es", DisplayName = Strings.Language_1069 },
                new LanguageOption() { Code = "1078", IsoCode = "af-za", DisplayName = Strings.Language_1078 },
                new LanguageOption() { Code = "1081", IsoCode = "hi-in", DisplayName = Strings.Language_1081 },
                new LanguageOption() { Code = "1086", IsoCode = "ms-my", DisplayName = Strings.Language_1086 },
                new LanguageOption() { Code = "1110", IsoCode = "gl-es", DisplayName = Strings.Language_1110 },
                new LanguageOption() { Code = "2052", IsoCode = "zh-cn", DisplayName = Strings.Language_2052 },
                new LanguageOption() { Code = "2057", IsoCode = "en-gb", DisplayName = Strings.Language_2057 },
                new LanguageOption() { Code = "2070", IsoCode = "pt", DisplayName = Strings.Language_2070 },
            };

            // Ordering here also fixes the order the list shows, since the view binds to this list
            // as it stands.
            this.AvailableLanguages = langs.OrderBy(x => x.IsoCode).ToList(); 
            // Preselects the "en-us" entry; FirstOrDefault yields null rather than throwing if
            // that code were removed from the table.
            this.SelectedLanguage = this.AvailableLanguages.FirstOrDefault(x => x.Code == "1033");
            this.InitializeCommands();

            // The properties are set before InitializeComponent and DataContext, so the bindings
            // find finished values when they first evaluate.
            InitializeComponent();

            this.DataContext = this;
        }

        /// <summary>
        /// Does nothing when no handler is attached, for example before the bindings subscribe.
        /// </summary>
        protected void RaisePropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    /// <summary>
    /// Plain data holder for one language row.
    /// </summary>
    public class LanguageOption
    {
        public string DisplayName { get; set; }
        public string Code { get; set; }
        public string IsoCode { get; set; }

        /// <summary>
        /// Returning DisplayName lets a list control show the name even without an item template.
        /// </summary>
        public override string ToString()
        {
            return this.DisplayName;
        }
    }
}

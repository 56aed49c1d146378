/*
 * Edits the desktop name kept in ApplicationOptions. The constructor loads it through
 * RefreshSettings. Each change to DesktopName validates the trimmed text and stores the resulting
 * UI message in DesktopNameValidationError, which in turn sets IsDesktopNameValid. SaveSettings
 * writes the name back, and the IDataErrorInfo members report the same message to WPF binding
 * validation.
 */
using System;
using System.ComponentModel;
using Torrora.Common.Filesystem;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Shell.Model;
using Torrora.Common.Utilities;

namespace CalneVio.Shell.ViewModel
{
    public class WelcomeViewModel : ApplicationContentViewModel, IDataErrorInfo
    {
        private string _desktopName;
        private bool _isDesktopNameValid;
        private string _desktopNameValidationError;
        private readonly ApplicationOptions _applicationOptions;

        public string DesktopName
        {
            get
            {
                return _desktopName;
            }
            set
            {
                // An unchanged value returns early, with no revalidation and no notification.
                if (_desktopName == value)
                {
                    return;
                }
                _desktopName = value;

                // Validate and notify UI
                DisplayNameValidationErrorException e =
                    DisplayNameValidation.ValidateDesktopDisplayName(_desktopName.Trim(), false);

                // we need this whitespace trimed name to validate against server side name policies
                // the only condition is that _desktopName should never be null.
                // IDataErrorInfo["DesktopName"] always checks for empty and null cases
                if (e != null)
                {
                    // A non-null exception means the name failed validation, and its UIMessage
                    // becomes the shown error.
                    DesktopNameValidationError = e.UIMessage;
                }
                else
                {
                    DesktopNameValidationError = null;
                }
                OnPropertyChanged("DesktopName");
            }
        }

        public bool IsDesktopNameValid
        {
            get
            {
                return _isDesktopNameValid;
            }
            private set
            {
                _isDesktopNameValid = value;
                OnPropertyChanged("IsDesktopNameValid");
            }
        }

        public string DesktopNameValidationError
        {
            get
            {
                return _desktopNameValidationError;
            }
            set
            {
                _desktopNameValidationError = value;

                // Update the IsDesktopValid property to reflect the valid/invalid status
                IsDesktopNameValid = string.IsNullOrEmpty(_desktopNameValidationError);

                OnPropertyChanged("DesktopNameValidationError");
            }
        }


        internal WelcomeViewModel(ApplicationOptions applicationOptions)
        {
            Validate.ParamNotNull(applicationOptions, "applicationOptions");
            _applicationOptions = applicationOptions;

            RefreshSettings();
        }

        public void RefreshSettings()
        {
            // If the options hold null while _desktopName is still null, the setter's equality
            // check returns before Trim. DesktopName then stays null, no error is set, and
            // IsDesktopNameValid keeps its default of false.
            DesktopName = _applicationOptions.DesktopName;
        }

        public void SaveSettings()
        {
            // Only this call writes back to ApplicationOptions; edits stay in the view model until
            // then.
            _applicationOptions.DesktopName = DesktopName;            
        }

        public string Error
        {
            // An empty string reports no object-level error, so validation is per property only.
            get { return string.Empty; }
        }

        public string this[string name]
        {
            get
            {
                // Only DesktopName is validated. Any other property name returns null, meaning no
                // error.
                if (name == "DesktopName")
                {
                    return DesktopNameValidationError;
                }

                return null;
            }
        }
    }
}

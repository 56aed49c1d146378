using System;
using CalneVio.Common.Models;
using CalneVio.Common.ViewModel;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// Base for option screens. Caption and explain text fall back to the defaults whenever no
    /// non-empty override is set.
    /// </summary>
    internal class DeviceOperationOptionViewModel : ApplicationContentViewModel
    {
        /// <summary>
        /// Default caption text used when descendants run.  This is the text that appears at the top of the option window.
        /// </summary>
        public string DefaultCaptionText { get; protected set; }

        /// <summary>
        /// Default explain text used when descendants run.  This is the text that appears at to bottom of the option window, describing available
        /// options for the user.
        /// </summary>
        public string DefaultExplainText { get; protected set; }

        /// <summary>
        /// Caption text for the option screen.  This is the text that appears at the top of the option window.
        /// </summary>
        /// <remarks>This text is initialized when the Options property is set, using the Options.OptionCaptionText property.  This text can be overriden
        /// by setting CaptionText directly.  You would do this if you wanted to change the caption after the option screen is rendered.</remarks>
        public string CaptionText
        {
            // A null or empty _captionText falls back to DefaultCaptionText, so assigning null
            // reverts to the default.
            get { return !String.IsNullOrEmpty(_captionText) ? _captionText : DefaultCaptionText; }
            set { _captionText = value; OnPropertyChanged("CaptionText"); }
        }

        /// <summary>
        /// Explain text for the option screen.  this is the text that appears at to bottom of the option window, describing available options
        /// for the user.
        /// </summary>
        /// <remarks>This text is initialized when the Options property is set, using the Options.OptionExplainText property.  This text can be overriden
        /// by setting ExplainText directly.  You would do this if you wanted to change the caption after the option screen is rendered.</remarks>
        public string ExplainText
        {
            get { return !String.IsNullOrEmpty(_explainText) ? _explainText : DefaultExplainText; }
            set { _explainText = value; OnPropertyChanged("ExplainText"); }
        }

        /// <summary>
        /// The content to be hosted by the mini-wizard page supporting this option screen.
        /// </summary>
        public ViewModelBase OptionContent
        {
            get { return _optionContent; }
            private set { _optionContent = value; OnPropertyChanged("OptionContent"); }
        }

        /// <summary>
        /// Used to notify applications that the option content is still being prepared.
        /// </summary>
        public bool IsWaitingForOptionData
        {
            get { return _isWaitingForOptionData; }
            private set { _isWaitingForOptionData = value; OnPropertyChanged("IsWaitingForOptionData"); }
        }

        /// <summary>
        /// Used to notify applications that preflight checking is in progress.  This check might take a while (e.g. we have to check against
        /// a server) and this gives the UI a chance to prevent users from continuing while preflight checking work is going on.  Beware: do not
        /// set this property to true and expect the app to reset it to false in a timely manner, as it is likely it needs to interact to get valid
        /// options to users.
        /// </summary>
        public bool IsWaitingForPreflight
        {
            get { return _isWaitingForPreflight; }
            private set { _isWaitingForPreflight = value; OnPropertyChanged("IsWaitingForPreflight"); }
        }

        /// <summary>
        /// The setter copies the caption, explain text and content once. After that, only
        /// IsOptionContentReady on the options object is tracked.
        /// </summary>
        public DeviceSwitchOptionViewModel Options
        {
            get { return _options; }
            set
            {
                _options = value;
                if (_options != null)
                {
                    CaptionText = _options.OptionCaptionText;
                    ExplainText = _options.OptionExplainText;
                    OptionContent = _options.OptionContent;
                    IsWaitingForOptionData = !_options.IsOptionContentReady;
                    _options.PropertyChanged += (sender, args) =>
                        {
                            // Handlers added for earlier options objects stay attached. The sender
                            // check makes them ignore events once a different object has been
                            // assigned.
                            if (args.PropertyName == "IsOptionContentReady" && sender == _options) // options assigned since are not this one's
                            {
                                IsWaitingForOptionData = !_options.IsOptionContentReady;
                            }
                        };
                }
                else
                {
                    // With no options there is nothing to wait for. Caption, explain text and
                    // content keep their previous values.
                    IsWaitingForOptionData = false;
                }
            }
        }

        // This event indicates that user triggered to continue this step anyway in the middle of
        // time consuming operation (e.g., checking region info for the destination device)
        public event EventHandler ContinuingAnyways;

        private string _captionText;
        private string _explainText;
        private ViewModelBase _optionContent;
        private bool _isWaitingForPreflight;
        /// <summary>
        /// Starts true, so a screen is shown as waiting until Options is assigned.
        /// </summary>
        private bool _isWaitingForOptionData = true;
        private DeviceSwitchOptionViewModel _options;
    }
}

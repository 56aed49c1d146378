/*
 * Backs the desktop overview details page. It holds an editable copy of the desktop name that
 * follows ApplicationOptions until applied, and commands to save that name and to start a manual
 * device switch wizard. It also builds five tip text blocks in code, each ending with a Learn more
 * hyperlink that opens the help window on its own topic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Constants;
using CalneVio.Common.ViewModel;
using CalneVio.Shell.Model;
using CalneVio.Shell.Resources;
using CalneVio.Shell.ViewModel.DeviceSwitchWizard;

namespace CalneVio.Shell.ViewModel
{
    internal class DesktopOverviewDetailsViewModel : ApplicationContentViewModel
    {
        #region Private Member Variables

        /// <summary>
        /// Working copy of the name bound to the edit field; it reaches ApplicationOptions only
        /// through ApplyDesktopNameChangeCommand.
        /// </summary>
        private string _desktopNameEditSetting;

        #endregion

        #region Public Accessors

        public DeviceViewContentController ViewContentController { get; set; }

        /// <summary>
        /// A setting for editing the Desktop's name.
        /// </summary>
        public string DesktopNameEditSetting
        {
            get
            {
                return _desktopNameEditSetting;
            }
            set
            {
                // Skipping equal values avoids a redundant change notification, for example when
                // the options handler copies back the name that was just applied.
                if (_desktopNameEditSetting == value)
                {
                    return;
                }
                _desktopNameEditSetting = value;
                OnPropertyChanged("DesktopNameEditSetting");
            }
        }

        public ApplicationOptions ApplicationOptions { get; private set; }

        public TextBlock Tip1Text { get; private set; }

        public TextBlock Tip2Text { get; private set; }

        public TextBlock Tip3Text { get; private set; }

        public TextBlock Tip4Text { get; private set; }

        public TextBlock Tip5Text { get; private set; }

        #endregion

        #region Public Commands

        /// <summary>
        /// Command used to apply Desktop name changes.
        /// </summary>
        public ICommand ApplyDesktopNameChangeCommand { get; private set; }

        public ICommand DeviceSwitchCommand { get; set; }

        #endregion

        #region Private Methods

        private void InitializeCommands()
        {
            // Copies the pending name into the options and persists it.
            ApplyDesktopNameChangeCommand = new CommandBase(p =>
            {
                ApplicationOptions.DesktopName = _desktopNameEditSetting;
                ApplicationOptions.SaveSettings();
            });

            DeviceSwitchCommand = new CommandBase(p =>
            {
                // A new wizard instance is created on every invocation, in manual switch mode.
                var deviceSwitchWizardViewModel = new DeviceSwitchWizardViewModel(DeviceSwitchWizardViewModel.WizardSubType.ManualDeviceSwitch);
                deviceSwitchWizardViewModel.Initialize(null, null);
                deviceSwitchWizardViewModel.LaunchWizard();
            });
        }
        #endregion

        #region Constructor/Initialization

        public DesktopOverviewDetailsViewModel(DeviceViewContentController viewContentController, ApplicationOptions applicationOptions) : base(ChargeRequirement.DoNotUseBattery)
        {
            // Both dependencies are required; null throws before any state is set.
            Validate.ParamNotNull(viewContentController, "viewContentController");
            Validate.ParamNotNull(applicationOptions, "applicationOptions");
            ViewContentController = viewContentController;
            ApplicationOptions = applicationOptions;
            DesktopNameEditSetting = ApplicationOptions.DesktopName;

            // Any change to DesktopName in the options replaces the edit field, discarding text
            // that was typed but not applied.
            ApplicationOptions.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "DesktopName")
                {
                    DesktopNameEditSetting = ApplicationOptions.DesktopName;
                }
            };

            InitializeCommands();

            Tip1Text = MakeTipTextBlock(HelpType.AddData, Language.FirstLaunchFinal_Tip1_Description);
            Tip2Text = MakeTipTextBlock(HelpType.CreateBackups, Language.FirstLaunchFinal_Tip2_Description);
            // The "{0}" placeholder is stripped from the description, and the bold sync-to text is
            // appended after the rest of the body, just before the Learn more link.
            Tip3Text = MakeTipTextBlock(HelpType.TransferData, 
                Language.FirstLaunchFinal_Tip3_Description.Replace("{0}",""),
                new Run(CalneVio.Common.Resources.Language.___SyncTo) { FontWeight = FontWeights.Bold } );
            Tip4Text = MakeTipTextBlock(HelpType.TransferDataUsingNFC, Language.FirstLaunchFinal_Tip4_Description);
            Tip5Text = MakeTipTextBlock(HelpType.LoadApps, Language.FirstLaunchFinal_Tip5_Description);
        }

        /// <summary>
        /// Body items are appended in order: strings become plain text and every other item is cast
        /// to Inline, so callers should pass only strings or inlines.
        /// </summary>
        private static TextBlock MakeTipTextBlock(HelpType helpType, params object[] mainBody)
        {
            var result = new TextBlock
            {
                Style = (Style)Application.Current.FindResource("TipDescriptionText"),
                TextWrapping = TextWrapping.Wrap
            };
            foreach (var r in mainBody)
            {
                if (r is string)
                {
                    result.Inlines.Add(r as string);
                }
                else
                {
                    result.Inlines.Add(r as Inline);
                }
            }
            // Four spaces separate the body text from the link.
            result.Inlines.Add(new Run("    "));
            // Clicking runs the shared help window command with this tip's help topic as its
            // parameter.
            result.Inlines.Add(new Hyperlink(new Run(Language.LearnMore))
            {
                Command = CalneVio.Common.Commands.ApplicationCommands.HelpWindowCommand,
                CommandParameter = helpType,
                Foreground = Brushes.White,
            });

            return result;
        }
        #endregion
    }
}

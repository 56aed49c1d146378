/*
 * Runs a multi-page device switch wizard inside the main window. Initialize builds each page view
 * model and wraps it in navigation content kept in NavigationItems under that page. It registers
 * the wrappers with the flow control in order: destination and source device selection, then
 * option, progress and error pages, then a final result page. Chosen devices flow from the
 * selection pages into the coordinator and the progress and result pages, while the coordinator
 * hands each added participant's options and operations back to the option and progress pages.
 * Pages steer the flow by setting skip flags on other pages and by returning a page from their
 * onto and forward handlers. LaunchWizard takes device management control and shows the wizard,
 * and Finish, run at most once, cancels running operations, removes the wizard, releases the
 * control, raises OnFinished and disposes.
 */
namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    // Using Declarations
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Unity;
    using Torrora.Common.Utilities.Events;
    using CalneVio.Common.Dialogs;
    using CalneVio.Common.Commands;
    using CalneVio.Common.Models;
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.Interfaces;
    using Services = CalneVio.Services;


    /// <summary>
    /// The device switch wizard which contains all the pages handling device selection,
    /// optional settings, progress and results.
    /// </summary>
    internal sealed class DeviceSwitchWizardViewModel : ShellEmbeddedWizardViewModel
    {
        //==============================================
        // Private Member Variables
        //==============================================
        private readonly IInternalDialogController _dialogController;

        // Track the last device used in the destination device selection page.
        private DeviceInfo _lastDestinationDeviceInfo;

        // Flag indicating device switch was launched from a device whose data can be transferred off
        private bool _destinationDevicePreselected;

        // View model for reused content alongside device switch wizard
        private SideContentViewModel _sideContentViewModel;

        // Simple flag on whether we've notified parties that the wizard is done or not.
        private bool _finished = false;

        // The currently chosen destination device
        private Services.Device.IDevice _destinationDevice;

        // Whether the destination device may still be changed
        private bool _canChangeDestinationDevice = true;

        //==============================================


        //==============================================
        // Public Member Variables and Properties
        //==============================================

        public WizardSubType SubType { get; private set; }

        /// <summary>
        /// Selects the page set. LegacyDeviceMigration leaves out the initial destination selection
        /// and switch type pages, and it is the only subtype whose destination selection page calls
        /// ChangeDestinationDevice. The value's name also becomes the coordinator's name.
        /// </summary>
        public enum WizardSubType
        {
            ManualDeviceSwitch,
            LegacyDeviceMigration,
        }

        // The device switch coordinator.  The wizard will coordinate device switches using the coordinator.
        internal InternalDeviceSwitchCoordinatorModel DeviceSwitchCoordinator { get; set; }
        //==============================================


        //==============================================
        // Device wizard page view models
        //==============================================

        // Page for first device connection if not already connected
        private DeviceSelectionViewModel InitialDestinationDeviceSelectionViewModel { get; set; }

        // Where Data will land after the operation
        private DeviceSelectionViewModel DestinationDeviceSelectionViewModel { get; set; }

        // Where the Data is coming from
        private DeviceSelectionViewModel SourceDeviceSelectionViewModel { get; set; }

        private DeviceSwitchTypeSelectionViewModel DeviceSwitchTypeSelectionViewModel { get; set; }

        private DataMigrationWarningViewModel DataMigrationWarningViewModel { get; set; }
        
        private SourceDeviceOptionViewModel SourceDeviceOptionViewModel { get; set; }

        /// <summary>
        /// Runs the source-side operations collected from participants; Finish cancels it if it is
        /// still running when the wizard ends.
        /// </summary>
        private SourceDeviceOperationProgressViewModel SourceDeviceOperationProgressViewModel { get; set; }

        private DeviceOperationErrorViewModel SourceDeviceOperationErrorViewModel { get; set; }

        private SimCardWarningViewModel SimCardWarningViewModel { get; set; }
        
        /// <summary>
        /// Runs the destination-side operations collected from participants against the device set
        /// by ChangeDestinationDevice; Finish cancels it if it is still running.
        /// </summary>
        private DestinationDeviceOperationProgressViewModel DestinationDeviceOperationProgressViewModel { get; set; }

        private DeviceOperationErrorViewModel DestinationDeviceOperationErrorViewModel { get; set; }

        /// <summary>
        /// Receives the destination device and the destination results; its IsMigration flag is set
        /// from the source OS when the flow leaves the source operation page.
        /// </summary>
        private DeviceSwitchFinalResultViewModel FinalResultViewModel { get; set; }

        /// <summary>
        /// Maps each page view model to the wrapper made for it in CreateNavigationContent. Pages
        /// look each other up here to set skip flags or to pick the next page, so any page a
        /// handler indexes must already be registered, or the indexer throws KeyNotFoundException.
        /// </summary>
        private Dictionary<ViewModelBase, NavigationContentViewModel> NavigationItems { get; set; }
        //==============================================


        //==============================================
        // Public Properties
        //==============================================
        public bool IsCancelled { get; private set; }
        //==============================================


        //==============================================
        // Public Events
        //==============================================
        public event EventHandler OnFinished;
        //==============================================


        //==============================================
        // Construction/Initialization
        //==============================================
        /// <summary>
        /// Constructor for the wizard
        /// </summary>
        public DeviceSwitchWizardViewModel(WizardSubType subType)
        {
            SubType = subType;
            
            this.NavigationItems = new Dictionary<ViewModelBase, NavigationContentViewModel>();

            // Instantiate our device switch coordinator
            this.DeviceSwitchCoordinator = new InternalDeviceSwitchCoordinatorModel(SubType.ToString());
            // The coordinator reports participants through AddParticipant, which writes into the
            // option and progress pages, so those pages must exist before any participant is
            // added.
            this.DeviceSwitchCoordinator.OnParticipantAdded += this.AddParticipant;

            // Instantiate our dialog controller
            _dialogController = App.Resolver.Resolve<IInternalDesktopViewController>().CreateDialogController();
            // Exposes the controller's dialogs through the wizard; the selection pages later point
            // the controller at the chosen device with SetActiveDeviceDialogs.
            this.DialogCollection = _dialogController.DialogCollection;
            
            // Flow-level finishing and cancelling differ: finishing runs Finish, while cancelling
            // only records IsCancelled, which the source operation completion handler reads to end
            // the wizard once its operation stops.
            this.NavigationFlowControl.OnFinished += (sender, args) =>
            {
                Finish();
            };
            this.NavigationFlowControl.OnCancelled += (sender, args) =>
            {
                IsCancelled = true;
            };
        }


        /// <summary>
        /// Takes device management control before pushing the wizard onto the main window; Finish
        /// pops the wizard and releases the control, so the two stay paired for each launch.
        /// </summary>
        public void LaunchWizard()
        {
            LogService.Logger.DebugFormat("Launch wizard. Name: {0}", this.DeviceSwitchCoordinator.Name);
            MainWindowViewModel mainWindowViewModel = App.Resolver.Resolve<MainWindowViewModel>();
            AcquireDeviceManagementControl();
            mainWindowViewModel.PushMainWireframeContent(this);
        }
        //==============================================


        //==============================================
        // Public Methods
        //==============================================
        protected override void Dispose(bool disposing)
        {
            // Disposes every page registered through CreateNavigationContent, then the
            // coordinator, before the base cleanup runs.
            foreach (var vmContent in this.NavigationItems.Keys)
            {
                vmContent.Dispose();
            }

            this.DeviceSwitchCoordinator.Dispose();

            base.Dispose(disposing);
        }
        //==============================================


        //==============================================
        // Wizard level handlers
        //==============================================
        /// <summary>
        /// Makes sure that the "finish" handler on the wizard is invoked no more than once.
        /// </summary>
        private void Finish()
        {
            // _finished makes later calls return at once. Finish can be reached from the flow
            // control, from any cancellable page, from the switch type page, from the option page
            // decision and from the source operation completion.
            if (_finished)
                return;

            _finished = true;
            
            // Running operations are cancelled before the wizard is removed; the null checks let
            // Finish run even when a progress page was never created.
            if (this.SourceDeviceOperationProgressViewModel != null && this.SourceDeviceOperationProgressViewModel.IsDeviceOperationInProgress)
            {
                this.SourceDeviceOperationProgressViewModel.CancelDeviceOperation();
            }

            if (this.DestinationDeviceOperationProgressViewModel != null && this.DestinationDeviceOperationProgressViewModel.IsDeviceOperationInProgress)
            {
                this.DestinationDeviceOperationProgressViewModel.CancelDeviceOperation();
            }
            
            MainWindowViewModel mainWindowViewModel = App.Resolver.Resolve<MainWindowViewModel>();
            mainWindowViewModel.PopMainWireframeContent(this);
            
            // Releases the control taken in LaunchWizard; ReleaseDeviceManagementControl returns
            // at once when no token is held, for example after a failed acquire.
            ReleaseDeviceManagementControl();

            // When the destination is still attached, the main view switches to that device so the
            // user lands on the device the data went to.
            if (this.DeviceSwitchCoordinator.DestinationDevice != null && this.DeviceSwitchCoordinator.DestinationDevice.IsAttached)
            {
                CaltaNoViewModel viewModel = App.Resolver.Resolve<CaltaNoViewModel>();
                viewModel.SetCurrentViewToDevice(this.DeviceSwitchCoordinator.DestinationDevice);
            }

            // Listeners are told only after the wizard is popped and device control is released,
            // and the wizard is disposed last.
            Eventer.Raise(this, OnFinished);
            base.Dispose();
        }

        /// <summary>
        /// Handles the coordinator's OnParticipantAdded. Each participant's source options replace
        /// the option page's options, while its source and destination operations are added to the
        /// two progress pages. With several participants, the operations add up but only the last
        /// participant's options remain.
        /// </summary>
        private void AddParticipant(DeviceSwitchMemberModel participant)
        {
            this.SourceDeviceOptionViewModel.Options = participant.SourceDeviceOptions;
            this.SourceDeviceOperationProgressViewModel.AddOperation(participant.SourceDeviceOperationModel);
            this.DestinationDeviceOperationProgressViewModel.AddOperation(participant.DestinationDeviceOperationModel);
        }

        /// <summary>
        /// Token from the device manager that marks this wizard as holding device management
        /// control; null means none is held, and both acquire and release test for it.
        /// </summary>
        private object _deviceManagementToken = null;
        private void AcquireDeviceManagementControl()
        {
            // The null check keeps repeated launches from acquiring twice. If resolving or
            // acquiring throws, the error is logged, the token stays null and the wizard carries
            // on without the control.
            if (_deviceManagementToken == null)
            {
                try
                {
                    var deviceManager = App.Resolver.Resolve<IDesktopDeviceManager>();
                    if (deviceManager != null)
                    {
                        // The returned token is the only handle kept; the same object must be
                        // handed back to ReleaseDesktopDeviceManagementControl.
                        _deviceManagementToken = deviceManager.AcquireDesktopDeviceManagementControl();
                    }
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("Unable to acquire device management", e);
                }
            }
        }

        private void ReleaseDeviceManagementControl()
        {
            if (_deviceManagementToken == null)
            {
                return;
            }
            var deviceManager = App.Resolver.Resolve<IDesktopDeviceManager>();
            if (deviceManager != null)
            {
                deviceManager.ReleaseDesktopDeviceManagementControl(_deviceManagementToken);
            }
            // Clearing the token lets a later AcquireDeviceManagementControl take the control
            // again.
            _deviceManagementToken = null;
        }

        /// <summary>
        /// Handles the first transition from the source select, when one is ready (the users select a device)
        /// </summary>
        /// <param name="device">The device that is ready</param>
        private void ChangeSourceDevice(Services.Device.IDevice device)
        {
            // The coordinator and the source progress page get the same device, so the source
            // operation runs against the device chosen on this page.
            this.DeviceSwitchCoordinator.ChangeSourceDevice(device);

            this.SourceDeviceOperationProgressViewModel.Device = device;

            // Allow the opposite devices to be selected
            this.DestinationDeviceSelectionViewModel.RefreshConnectedDevices();

            // The flow advances only while the source selection page is the visible page. It moves
            // on when the default device criteria hold, or otherwise when the new device is
            // connected. For example, selecting a device that is not the default and is not
            // connected leaves the page in place.
            NavigationContentViewModel currentContent = this.NavigationItems[SourceDeviceSelectionViewModel];
            if (currentContent != null && currentContent == this.NavigationFlowControl.ActiveContent)
            {
                if (SourceDeviceSelectionViewModel.IsDefaultDeviceCriteriaSatisfied)
                {
                    this.NavigationFlowControl.NavigateNext(this);
                }
                else if (device != null && device.IsConnected)
                {
                    this.NavigationFlowControl.NavigateNext(this);
                }
            }
        }

        /// <summary>
        /// Changes the destination device
        /// </summary>
        /// <param name="device"></param>
        private void ChangeDestinationDevice(Services.Device.IDevice device)
        {
            // Once locked, the destination cannot change here. Initialize sets the lock when a
            // destination is passed in, and the initial destination page sets it when the user
            // moves forward.
            if (!_canChangeDestinationDevice)
            {
                return;
            }

            // The coordinator, the destination progress page and the final result page all receive
            // the same device. It also becomes the destination selection page's default, which
            // that page's onto handler checks before being passed by.
            this.DeviceSwitchCoordinator.ChangeDestinationDevice(device);
            
            this.DestinationDeviceOperationProgressViewModel.Device = device;
            this.FinalResultViewModel.SetDestinationDevice(device);

            // Mark this as the default device
            this.DestinationDeviceSelectionViewModel.SetDefaultDevice(device);

            // Same rule as for the source: the flow advances only while this page is visible, on
            // satisfied default criteria or on a connected device.
            NavigationContentViewModel currentContent = this.NavigationItems[DestinationDeviceSelectionViewModel];
            if (currentContent != null && currentContent == this.NavigationFlowControl.ActiveContent)
            {
                if (this.DestinationDeviceSelectionViewModel.IsDefaultDeviceCriteriaSatisfied)
                {
                    this.NavigationFlowControl.NavigateNext(this);
                }
                else if ((device != null) && (device.IsConnected))
                {
                    this.NavigationFlowControl.NavigateNext(this);
                }
            }
            _destinationDevice = device;
        }

        /// <summary>
        /// Must run after construction. It sets the destination lock, builds all pages in flow
        /// order, initializes the coordinator with both devices, seeds the default devices and then
        /// shows the first page. For example, Initialize(source, null) leaves the destination free
        /// to choose, while Initialize(source, destination) locks it from the start.
        /// </summary>
        public void Initialize(Services.Device.IDevice sourceDevice, Services.Device.IDevice destinationDevice)
        {
            _destinationDevicePreselected = destinationDevice != null;
            _canChangeDestinationDevice = !_destinationDevicePreselected;
            _destinationDevice = destinationDevice;

            // The side content must exist before any page is wrapped, since every wrapper receives
            // _sideContentViewModel.
            CreateDeviceStatusViewModels();

            // Create the view models and then navigation wrappers for all content pages.
            if (this.SubType != WizardSubType.LegacyDeviceMigration)
            {
                // Only subtypes other than LegacyDeviceMigration get the initial destination and
                // switch type pages. For LegacyDeviceMigration,
                // InitialDestinationDeviceSelectionViewModel stays null, which the source filter
                // and the default seeding below test.
                CreateInitialDestinationDeviceSelectionViewModel(destinationDevice);
                CreateDeviceSwitchTypeSelectionViewModel();
            }
            // Creation order is also registration order with the flow control, so these calls fix
            // the page sequence.
            CreateSourceDeviceSelectionViewModel(sourceDevice);
	        CreateSourceDeviceMigrationWarningViewModel(sourceDevice);
            CreateSourceDeviceOptionViewModel();
            CreateSourceDeviceOperationViewModel(sourceDevice);
            CreateSourceDeviceOperationErrorViewModel(sourceDevice);
            CreateSimCardWarningViewModel();
            CreateDestinationDeviceSelectionViewModel();
            CreateDestinationDeviceOperationViewModel();
            CreateDestinationDeviceOperationErrorViewModel();
            CreateDeviceSwitchFinalResultViewModel();

            // The coordinator is initialized only after every page exists, so any participant it
            // adds finds the option and progress pages in place.
            this.DeviceSwitchCoordinator.Initialize(sourceDevice, destinationDevice);

            _sideContentViewModel = new SideContentViewModel();

            // Mark the default onces
            this.SourceDeviceSelectionViewModel.SetDefaultDevice(sourceDevice);
            // The initial destination page exists only outside LegacyDeviceMigration, hence the
            // null check.
            if (InitialDestinationDeviceSelectionViewModel != null)
            {
                InitialDestinationDeviceSelectionViewModel.SetDefaultDevice(destinationDevice);
            }

            this.DestinationDeviceSelectionViewModel.SetDefaultDevice(destinationDevice);
            this.FinalResultViewModel.SetDestinationDevice(destinationDevice);

            // Check to see if the default data migration device is connected
            // If so we will advance to the destination page automatically
            this.SourceDeviceSelectionViewModel.RefreshConnectedDevices();
            this.DestinationDeviceSelectionViewModel.RefreshConnectedDevices();


            this.NavigationFlowControl.NavigateFirst();
        }

        /// <summary>
        /// Creates the side content that every page wrapper shares; Initialize calls it before
        /// creating any page.
        /// </summary>
        private void CreateDeviceStatusViewModels()
        {
            _sideContentViewModel = new SideContentViewModel();
        }

        /// <summary>
        /// Generic helper for wrapping a page in navigation content
        /// </summary>
        /// <param name="mainContent">The main content</param>
        /// <param name="cancellable">Whether the content can be cancelled</param>
        /// <returns>Returns the wrapping content</returns>
        private NavigationContentViewModel CreateNavigationContent(ViewModelBase sideContent, ViewModelBase mainContent, bool cancellable)
        {
            // Records the wrapper under its page in NavigationItems, replacing any earlier wrapper
            // for the same page. A cancellable wrapper ends the whole wizard through Finish when
            // it is cancelled; a non-cancellable one gets no handler here, and its creator decides
            // what cancelling does.
            var retVal = new NavigationContentViewModel(sideContent, mainContent);
            if (cancellable)
            {
                retVal.OnCancelled += (sender, args) =>
                {
                    Finish();
                };
                retVal.CanCancel = true;
            }
            NavigationItems[mainContent] = retVal;
            return retVal;
        }

        /// <summary>
        /// Besides recording the wrapper, registers it with the flow control, so the order of these
        /// calls decides page order.
        /// </summary>
        private NavigationContentViewModel AddNavigationContent(ViewModelBase sideContent, ViewModelBase mainContent, bool cancellable)
        {
            var retVal = CreateNavigationContent(sideContent, mainContent, cancellable);

            //push the content onto the active wizard
            this.NavigationFlowControl.AddNavigationContent(retVal);

            return retVal;
        }



        /// <summary>
        /// Builds the first page of the manual switch. The page is cancellable but allows neither
        /// backward nor manual forward navigation, so it is left through a device change or by
        /// cancelling.
        /// </summary>
        private void CreateInitialDestinationDeviceSelectionViewModel(Services.Device.IDevice preselectedDestinationDevice)
        {
            string destinationDeviceMessage = CalneVio.Shell.Resources.Language.ReadingDataOffNewDevice;
            string destinationDeviceHeadline = CalneVio.Shell.Resources.Language.DestinationDeviceSelectionHeadline;
            string destinationDeviceDescription = CalneVio.Shell.Resources.Language.DestinationDeviceSelectionDescription;
            // The filter accepts a device only when it is not null, is not the coordinator's
            // source at the time of the call, and supports device switching.
            InitialDestinationDeviceSelectionViewModel = new DeviceSelectionViewModel(device => (device != null && device != DeviceSwitchCoordinator.SourceDevice && device.Capabilities.DeviceSwitchSupported), destinationDeviceMessage, destinationDeviceHeadline, destinationDeviceDescription);

            var navContent = AddNavigationContent(_sideContentViewModel, InitialDestinationDeviceSelectionViewModel, true);
            navContent.CanNavigateBackward = false;
            navContent.CanNavigateForward = false;
            navContent.IsManualForwardNavigationAllowed = false;
            // Entering activates the page and refreshes its devices; leaving deactivates it and
            // keeps its device info in _lastDestinationDeviceInfo.
            navContent.OnNavigatedOnto += (s, e)
                => { InitialDestinationDeviceSelectionViewModel.IsActive = true; InitialDestinationDeviceSelectionViewModel.RefreshConnectedDevices(); };
            navContent.OnNavigatedAway += (s, e)
                => { InitialDestinationDeviceSelectionViewModel.IsActive = false; _lastDestinationDeviceInfo = InitialDestinationDeviceSelectionViewModel.DeviceInfo; };

            // A new selection disables forward until the device change handler advances, and
            // routes device dialogs to the selected device.
            InitialDestinationDeviceSelectionViewModel.OnDeviceSelected += (device) =>
            {
                navContent.CanNavigateForward = false;
                _dialogController.SetActiveDeviceDialogs(device);
            };
            // Runs for a connecting device and returns a warning to show, or null. It returns null
            // unless this page is active and the device matches the default, when one is set.
            // After running the destination preflight check on the option page's options, it
            // returns only the unsigned warning, which lets the user continue. That warning is
            // returned only when no destination was passed in and PersonalPerimeterBbid is null or
            // empty.
            InitialDestinationDeviceSelectionViewModel.ExtraConnectionWork = (device) =>
            {
                if (NavigationFlowControl.ActiveContent != navContent)
                {
                    return null;
                }

                if ((InitialDestinationDeviceSelectionViewModel.DefaultDevice != null) &&
                    (InitialDestinationDeviceSelectionViewModel.DefaultDevice != device))
                {
                    //This is not the device you are looking for
                    return null;
                }

                this.SourceDeviceOptionViewModel.Options.DoPreflightCheck(
                    DeviceSwitchPreflightCheckStage.CONNECTED_DESTINATION, device);

                if (!_destinationDevicePreselected && string.IsNullOrEmpty(device.PersonalPerimeterBbid))
                {
                    return new DeviceSelectionWarning()
                    {
                        CanContinue = true,
                        Title = CalneVio.Shell.Resources.Language.DeviceSwitch_NotSignedIntoBBID_Title,
                        Message = CalneVio.Shell.Resources.Language.DeviceSwitch_NotSignedIntoBBID_Body,
                    };
                }

                return null;
            };
            // Acts only on the selected device and only while this page is visible.
            // ChangeDestinationDevice may already advance, and the NavigateNext below runs only if
            // this page is still active afterwards, so a non-null device moves the flow on once.
            InitialDestinationDeviceSelectionViewModel.OnDeviceChanged += (device) =>
            {
                if ((InitialDestinationDeviceSelectionViewModel.SelectedDevice == null)
                    || (device != InitialDestinationDeviceSelectionViewModel.SelectedDevice.Device))
                {
                    return;
                }

                if (NavigationFlowControl.ActiveContent != navContent)
                {
                    return;
                }

                ChangeDestinationDevice(device);

                if ((device != null) && (navContent == this.NavigationFlowControl.ActiveContent))
                {
                    this.NavigationFlowControl.NavigateNext(this);
                }
            };
            // Moving forward from this page fixes the destination: _canChangeDestinationDevice
            // turns false, so later ChangeDestinationDevice calls return at once. The handler
            // returns no page.
            navContent.SetNavigateForwardHandler(() =>
            {
                _canChangeDestinationDevice = false;
                return null;
            });
            // On entry without a default device, any earlier selection is cleared so the user
            // picks again.
            navContent.SetNavigateOntoHandler(() =>
            {
                if ((InitialDestinationDeviceSelectionViewModel.DefaultDevice == null))
                {
                    InitialDestinationDeviceSelectionViewModel.SelectedDevice = null;
                }
                return null;
            });
        }

        /// <summary>
        /// Second page of the manual switch. Leaving it with TransferFromDevice false ends the
        /// wizard. For a connected destination, it then opens that device's tab, and it also starts
        /// the restore dialog when HasRunNewDeviceWizard held.
        /// </summary>
        private void CreateDeviceSwitchTypeSelectionViewModel()
        {
            DeviceSwitchTypeSelectionViewModel = new DeviceSwitchTypeSelectionViewModel();
            var navContent = AddNavigationContent(this._sideContentViewModel, DeviceSwitchTypeSelectionViewModel, true);
            navContent.OnNavigatedAway = (s, a) =>
            {
                //User is picking from file.
                if (!DeviceSwitchTypeSelectionViewModel.TransferFromDevice)
                {
                    // Restore wizard back to its main page, if not finished.
                    Services.Device.IDevice destinationDevice = DeviceSwitchCoordinator.DestinationDevice;

                    // Read before Finish so that the message and the later restore use the same
                    // answer; destinationDevice is captured now for the deferred callback.
                    bool hasRunNewDeviceWizard = DeviceConnectionController.HasRunNewDeviceWizard(destinationDevice);

                    // Show message box for Restore.
                    if (!hasRunNewDeviceWizard)
                    {
                        // When HasRunNewDeviceWizard is false, the user gets the NeedNdw message,
                        // and the callback below selects the tab without launching a restore.
                        MessageDialogBox.ShowMessage(
                            CalneVio.Shell.Resources.Language.DeviceSwitchTypeSelection_FromFileMessageNeedNdw_Title,
                            CalneVio.Shell.Resources.Language.DeviceSwitchTypeSelection_FromFileMessageNeedNdw_Title,
                            CalneVio.Shell.Resources.Language.DeviceSwitchTypeSelection_FromFileMessageNeedNdw_Body,
                            System.Windows.MessageBoxImage.Asterisk,
                            System.Windows.MessageBoxButton.OK);
                    }
                    else
                    {
                        MessageDialogBox.ShowMessage(
                            CalneVio.Shell.Resources.Language.DeviceSwitchTypeSelection_FromFileMessage_Title,
                            CalneVio.Shell.Resources.Language.DeviceSwitchTypeSelection_FromFileMessage_Title,
                            CalneVio.Shell.Resources.Language.DeviceSwitchTypeSelection_FromFileMessage_Body,
                            System.Windows.MessageBoxImage.Asterisk,
                            System.Windows.MessageBoxButton.OK);
                    }


                    // Finish pops and disposes the wizard, so the tab switch is queued on the
                    // dispatcher and runs after the current navigation work.
                    Finish();

                    if (DeviceSwitchCoordinator.DestinationDevice != null && DeviceSwitchCoordinator.DestinationDevice.IsConnected)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(delegate()
                        {
                            CaltaNoViewModel caltaNoViewModel = App.Resolver.Resolve<CaltaNoViewModel>();
                            //double check for device existence, because user could have selected damaged(from device) destination when
                            //wizard opened with BKS
                            DeviceViewContentController destinationViewModel = caltaNoViewModel.GetDeviceViewModel(destinationDevice);
                            // When no device view exists for the captured device, nothing further
                            // happens.
                            if (destinationViewModel != null)
                            {
                                caltaNoViewModel.RequestTabSelection(destinationViewModel.TabModel, false);
                                if (hasRunNewDeviceWizard)
                                {
                                    // should restore from file. 
                                    InternalCommands.LaunchRestoreDialog.Execute((DeviceSwitchCoordinator.DestinationDevice.PIN));
                                }
                            }
                        }));
                    }

                }
            };
        }

        /// <summary>
        /// Decides whether two devices may pair in a switch. A null on either side accepts, because
        /// nothing is chosen yet. Otherwise the devices must differ and share a form factor, the
        /// first must not be Os7_9, and it must not be a GallaViaHandheld when the second is Os7_9.
        /// For example, two GallaViaHandheld devices with the second on Os7_9 pass the form factor
        /// check but fail at the GallaViaHandheld check.
        /// </summary>
        public bool ValidateDeviceSelection(Services.Device.IDevice newDevice, Services.Device.IDevice sourceDevice)
        {
            if (newDevice == null)
            {
                return true;
            }
            if (sourceDevice == null)
            {
                return true;
            }

            if (newDevice == sourceDevice)
            {
                return false;
            }

            if (newDevice.FormFactor != sourceDevice.FormFactor)
            {
                return false;
            }

            if ((newDevice.FormFactor == Services.Device.DeviceFormFactor.GallaViaHandheld) && (sourceDevice.OsType == Services.Device.DeviceOsType.Os7_9))
            {
                return false;
            }
            if (newDevice.OsType == Services.Device.DeviceOsType.Os7_9)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the source selection page. Its filter rejects any device once the wizard is
        /// disposed. It then checks each candidate against the approved initial destination and
        /// against the destination page's default device with ValidateDeviceSelection, passing the
        /// candidate as the second argument.
        /// </summary>
        private void CreateSourceDeviceSelectionViewModel(Services.Device.IDevice initialSourceDevice)
        {
            string sourceDeviceMessage = CalneVio.Shell.Resources.Language.SourceDeviceConnectionRequired;
            string sourceDeviceHeadline;
            string sourceDeviceDescription;


            sourceDeviceHeadline = CalneVio.Shell.Resources.Language.SourceDeviceSelectionHeadline;
            sourceDeviceDescription = CalneVio.Shell.Resources.Language.SourceDeviceSelectionDescription;

            SourceDeviceSelectionViewModel = new DeviceSelectionViewModel(device =>
            {
                if (IsDisposed || device == null)
                {
                    return false;
                }

                // Each check applies only when that page and its device exist; a null destination
                // device makes ValidateDeviceSelection accept.
                if (InitialDestinationDeviceSelectionViewModel != null && 
                    (InitialDestinationDeviceSelectionViewModel.ApprovedSelectedDevice != null))
                {
                    if (!ValidateDeviceSelection(InitialDestinationDeviceSelectionViewModel.ApprovedSelectedDevice.Device, device))
                    {
                        return false;
                    }
                }

                if (DestinationDeviceSelectionViewModel != null)
                {
                    if (!ValidateDeviceSelection(DestinationDeviceSelectionViewModel.DefaultDevice, device))
                    {
                        return false;
                    }
                }
                return true;
            },
                                                                         sourceDeviceMessage, sourceDeviceHeadline, sourceDeviceDescription);
            var navContent = AddNavigationContent(_sideContentViewModel, SourceDeviceSelectionViewModel, true);
            // Captured by the handlers below. The first ExtraConnectionWork call sets it true,
            // whatever that call returns, and the option page decision ends a switch of any
            // subtype other than LegacyDeviceMigration while it is still false.
            bool osVersionCompatible = false;

            navContent.CanNavigateForward = false;
            navContent.IsManualForwardNavigationAllowed = false;

            navContent.OnNavigatedOnto += (s, e) => { SourceDeviceSelectionViewModel.IsActive = true; SourceDeviceSelectionViewModel.RefreshConnectedDevices(); };
            navContent.OnNavigatedAway += (s, e) => { SourceDeviceSelectionViewModel.IsActive = false; };

            // Returns the warning to show for a connecting source, or null when this page is
            // inactive or nothing is selected. An Os10OrAbove selection whose connecting device
            // has no PersonalPerimeterBbid gets the unsigned warning. The source preflight check
            // then runs on the selected device, and the unsigned warning takes priority over its
            // result.
            SourceDeviceSelectionViewModel.ExtraConnectionWork = (device) =>
            {
                osVersionCompatible = true;
                if (NavigationFlowControl.ActiveContent != navContent)
                {
                    return null;
                }

                if (SourceDeviceSelectionViewModel.SelectedDevice == null)
                {
                    return null;
                }

                DeviceSelectionWarning checkOsVersionWarning = null;
                // The OS is read from the selected device, while the PersonalPerimeterBbid test
                // reads the connecting device passed in.
                if (SourceDeviceSelectionViewModel.SelectedDevice.Device.OsType == Services.Device.DeviceOsType.Os10OrAbove)
                {
                    var personalPerimeterBBID = !string.IsNullOrEmpty(device.PersonalPerimeterBbid);
                    if (!personalPerimeterBBID)
                    {
                        checkOsVersionWarning = new DeviceSelectionWarning()
                        {
                            CanContinue = true,
                            Title = CalneVio.Shell.Resources.Language.DeviceSwitch_NotSignedIntoBBID_Title,
                            Message = CalneVio.Shell.Resources.Language.DeviceSwitch_NotSignedIntoBBID_Body,
                        };
                    }
                }

                // Only a warning that blocks continuing returns before the preflight check; the
                // unsigned warning above allows continuing, so the preflight check still runs.
                if (checkOsVersionWarning != null && !checkOsVersionWarning.CanContinue)
                {
                    return checkOsVersionWarning;
                }

                var localWarning = this.SourceDeviceOptionViewModel.Options.DoPreflightCheck(
                    DeviceSwitchPreflightCheckStage.CONNECTED_SOURCE, SourceDeviceSelectionViewModel.SelectedDevice.Device);

                return checkOsVersionWarning ?? localWarning;
            };

            // Device dialogs follow the source selection unless the wizard has already been
            // disposed.
            SourceDeviceSelectionViewModel.OnDeviceSelected += (device) =>
            {
                if (IsDisposed) { return; }

                _dialogController.SetActiveDeviceDialogs(device);
            };

            // Changes for devices other than the selected one are ignored. ChangeSourceDevice may
            // already advance, and the extra NavigateNext runs only while this page is still
            // active.
            SourceDeviceSelectionViewModel.OnDeviceChanged += (device) =>
            {
                if ((SourceDeviceSelectionViewModel.SelectedDevice == null) || (device != SourceDeviceSelectionViewModel.SelectedDevice.Device))
                {
                    return;
                }

                ChangeSourceDevice(device);
                if ((device != null) && (NavigationItems[SourceDeviceSelectionViewModel] == this.NavigationFlowControl.ActiveContent))
                {
                    this.NavigationFlowControl.NavigateNext(this);
                }
            };



            // Picks the page after source selection. Outside LegacyDeviceMigration, it ends the
            // wizard if ExtraConnectionWork never ran. A source that supports data migration shows
            // the migration warning and skips the option page. Any other source, or no selection,
            // skips the warning and shows the option page. Each branch sets both skip flags, so
            // one page is shown and the other is skipped.
            Func<NavigationContentViewModel> determineOptionPage = () =>
            {
                if ((this.SubType != WizardSubType.LegacyDeviceMigration) && !osVersionCompatible)
                {
                    Finish();
                    return null;
                }

                if (this.SourceDeviceSelectionViewModel.SelectedDevice != null &&
                    this.SourceDeviceSelectionViewModel.SelectedDevice.Device != null &&
                    this.SourceDeviceSelectionViewModel.SelectedDevice.Device.Capabilities.DeviceDataMigrationSupported)
                {
                    this.NavigationItems[this.DataMigrationWarningViewModel].ShouldSkipForward = false;
                    this.NavigationItems[this.SourceDeviceOptionViewModel].ShouldSkipForward = true;
                    return this.NavigationItems[this.DataMigrationWarningViewModel];
                }

                this.NavigationItems[this.DataMigrationWarningViewModel].ShouldSkipForward = true;
                this.NavigationItems[this.SourceDeviceOptionViewModel].ShouldSkipForward = false;
                return this.NavigationItems[this.SourceDeviceOptionViewModel];
            };

            navContent.SetNavigateOntoHandler(() =>
            {
                // If there always is a handler for the selected device (there is now), then if this.IsDefaultDeviceCriteriaSatisfied,
                // determineOptionPage() will do its job when SelectedDevice is set to Default in the OnNavigatedOnto handlers.
                // Otherwise, will reload last connected device from .xml into drop-down box and have it
                // highlighted, even though it's never loaded into the GUI. To work around it, will
                // do determineOptionPage() in this case as well.
                if (this.SourceDeviceSelectionViewModel.IsDefaultDeviceCriteriaSatisfied)
                {
                    return determineOptionPage();
                }
                return null;
            });

            // Forward navigation always runs the option page decision, so the skip flags are fixed
            // before the flow moves on.
            navContent.SetNavigateForwardHandler(() =>
            {
                return determineOptionPage();
            });

            // When no source was passed to Initialize, each visit clears the selection and the
            // coordinator's source, so a source is chosen anew.
            navContent.OnNavigatedOnto += (sender, args) =>
            {
                if (initialSourceDevice == null)
                {
                    this.SourceDeviceSelectionViewModel.SelectedDevice = null;
                    this.DeviceSwitchCoordinator.ChangeSourceDevice(null);
                }
            };
        }

        /// <summary>
        /// Skipped in both directions until the option page decision clears its forward skip. When
        /// a migration-capable source is passed in, backward navigation from this page is disabled.
        /// </summary>
        private void CreateSourceDeviceMigrationWarningViewModel(Services.Device.IDevice sourceDevice)
        {
            DataMigrationWarningViewModel = new DataMigrationWarningViewModel();    
            var navContent = AddNavigationContent(_sideContentViewModel, DataMigrationWarningViewModel, true);

            navContent.ShouldSkipForward = true;
            navContent.ShouldSkipBackward = true;

            if (sourceDevice != null && sourceDevice.Capabilities.DeviceDataMigrationSupported)
            {
                navContent.CanNavigateBackward = false;
            }
        }

        /// <summary>
        /// Forward stays disabled while the option page waits for option data or for a preflight
        /// result. The initial value checks only option data, and a later change to either property
        /// recomputes both.
        /// </summary>
        private void CreateSourceDeviceOptionViewModel()
        {
            this.SourceDeviceOptionViewModel = new SourceDeviceOptionViewModel();
            var navContent = AddNavigationContent(_sideContentViewModel, SourceDeviceOptionViewModel, true);
            navContent.CanNavigateForward = !this.SourceDeviceOptionViewModel.IsWaitingForOptionData;

            navContent.ShouldSkipBackward = true;
            navContent.PageNumberingMode = NavigationContentViewModel.NumberingMode.CustomStart;

            this.SourceDeviceOptionViewModel.PropertyChanged += (sender, eventArgs) =>
            {
                if (eventArgs.PropertyName == "IsWaitingForOptionData" || eventArgs.PropertyName == "IsWaitingForPreflight")
                {
                    navContent.CanNavigateForward = !this.SourceDeviceOptionViewModel.IsWaitingForOptionData && !this.SourceDeviceOptionViewModel.IsWaitingForPreflight;
                }
            };
        }

        /// <summary>
        /// Builds the source operation page. Its wrapper is made non-cancellable, so cancelling
        /// does not run Finish. Instead CanCancel is turned on here and OnCancelled cancels the
        /// running operation, while the completion handler finishes the wizard when IsCancelled is
        /// set.
        /// </summary>
        private void CreateSourceDeviceOperationViewModel(Services.Device.IDevice sourceDevice)
        {
            SourceDeviceOperationProgressViewModel = new SourceDeviceOperationProgressViewModel{Device = sourceDevice};
            
            var navContent = AddNavigationContent(_sideContentViewModel, SourceDeviceOperationProgressViewModel, false);


            navContent.CanNavigateForward = false;
            navContent.CanNavigateBackward = false;
            navContent.ShouldSkipBackward = true;
            navContent.CanCancel = true;

            // Every visit resets the error page to skipped, clears old results, resets the error
            // view and unskips destination selection, then starts the operation. The callback lets
            // the running operation turn cancelling on or off.
            navContent.OnNavigatedOnto += (sender, args) =>
            {
                this.NavigationItems[this.SourceDeviceOperationErrorViewModel].ShouldSkipForward = true;
                this.NavigationItems[this.SourceDeviceOperationErrorViewModel].ShouldSkipBackward = true;

                if (this.SourceDeviceOperationProgressViewModel.OperationResults != null)
                {
                    this.SourceDeviceOperationProgressViewModel.OperationResults.Clear();
                }
                SourceDeviceOperationErrorViewModel.Reset();

                NavigationItems[this.DestinationDeviceSelectionViewModel].ShouldSkipForward = false;

                this.SourceDeviceOperationProgressViewModel.StartDeviceOperation(cancellationEnabled => { navContent.CanCancel = cancellationEnabled; });
            };

            // When cancelled, Finish is queued on the dispatcher rather than called inside the
            // completion event. Otherwise the error page gets the results, with hasPasscodeSet
            // false for an Os7_9 source and true for any other or null source, and the flow
            // advances.
            this.SourceDeviceOperationProgressViewModel.OnOperationCompleted += (sender, args) =>
            {
                // Handle wizard cancellation.
                if (this.IsCancelled)
                {
                    Dispatcher.BeginInvoke(new Action(() => Finish()));
                    return;
                }
                else
                {
                    bool hasPasscodeSet = true;
                    if (sourceDevice != null && sourceDevice.OsType == Services.Device.DeviceOsType.Os7_9)
                    {
                        hasPasscodeSet = false;
                    }
                    SourceDeviceOperationErrorViewModel.SetOperationResults(this.SourceDeviceOperationProgressViewModel.OperationResults, hasPasscodeSet);

                    base.NavigationFlowControl.NavigateNext(this);
                }
            };
            
            // Marks the final result as a migration only for an Os7_9 source. It then goes to the
            // error page when the results hold errors, or to the SIM card warning otherwise. For
            // example, an Os7_9 source with errors sets IsMigration true and shows the error page.
            navContent.SetNavigateForwardHandler(() =>
            {
                if (this.SourceDeviceOperationProgressViewModel.Device != null &&
                    this.SourceDeviceOperationProgressViewModel.Device.OsType == Services.Device.DeviceOsType.Os7_9)
                {
                    this.FinalResultViewModel.IsMigration = true;
                }
                else
                {
                    this.FinalResultViewModel.IsMigration = false;
                }

                // if there are errors, skip the  SIM unlock warning and move onto error view model
                if (this.SourceDeviceOperationErrorViewModel.HasErrors)
                {
                    return this.NavigationItems[this.SourceDeviceOperationErrorViewModel];
                }
                else
                {
                    return this.NavigationItems[this.SimCardWarningViewModel];
                }
            });
            
            navContent.OnCancelled += (sender, args) =>
            {
                SourceDeviceOperationProgressViewModel.CancelDeviceOperation();
            };
        }

        /// <summary>
        /// Reached only when the source forward handler picks it. Retry asks the flow to navigate
        /// back, and forward is disabled here, so the user leaves by going back or by cancelling.
        /// </summary>
        private void CreateSourceDeviceOperationErrorViewModel(Services.Device.IDevice sourceDevice)
        {
            SourceDeviceOperationErrorViewModel = new DeviceOperationErrorViewModel(false);
            var navContent = AddNavigationContent(_sideContentViewModel, SourceDeviceOperationErrorViewModel, true);
            SourceDeviceOperationErrorViewModel.OnRetry += (s, p) => { NavigationFlowControl.NavigateBack(null); };
            navContent.ShouldSkipBackward = true;
            navContent.ShouldSkipForward = true;
            navContent.PageNumberingMode = NavigationContentViewModel.NumberingMode.CustomTotal;
            navContent.CanNavigateForward = false;
            navContent.CanNavigateBackward = true;

            // No going back to the passcode page for an Os7_9 source device.
            if (sourceDevice != null && sourceDevice.OsType == Services.Device.DeviceOsType.Os7_9)
            {
                navContent.CanNavigateBackward = false;
            }
        }
        
        /// <summary>
        /// Reached after a source operation without errors; the user may continue, but cannot go
        /// back to the operation page.
        /// </summary>
        private void CreateSimCardWarningViewModel()
        {
            SimCardWarningViewModel = new SimCardWarningViewModel();
            var navContent = AddNavigationContent(this._sideContentViewModel, SimCardWarningViewModel, false);
            navContent.CanNavigateForward = true;
            navContent.CanNavigateBackward = false;
            navContent.ShouldSkipBackward = false;
        }

        /// <summary>
        /// Builds the destination page. Its filter rejects a null device, the current source, a
        /// device without switch support, a GallaViaHandheld when the source is Os7_9, and any
        /// device whose form factor differs from the source. With no source yet, only the null and
        /// switch support checks apply.
        /// </summary>
        private void CreateDestinationDeviceSelectionViewModel()
        {
            string destinationDeviceMessage = CalneVio.Shell.Resources.Language.DestinationDeviceConnectionRequired;
            string destinationDeviceHeadline = CalneVio.Shell.Resources.Language.DestinationDeviceSelectionHeadline;
            string destinationDeviceDescription = CalneVio.Shell.Resources.Language.DestinationDeviceSelectionDescription;
            DestinationDeviceSelectionViewModel = new DeviceSelectionViewModel(device =>
            {
                if ((device == null) || (device == this.DeviceSwitchCoordinator.SourceDevice))
                {
                    return false;
                }

                if (!device.Capabilities.DeviceSwitchSupported)
                {
                    return false;
                }

                if ((DeviceSwitchCoordinator.SourceDevice != null)
                    && (DeviceSwitchCoordinator.SourceDevice.OsType == Services.Device.DeviceOsType.Os7_9)
                    && (device.FormFactor == Services.Device.DeviceFormFactor.GallaViaHandheld))
                {
                    return false;
                }

                if ((DeviceSwitchCoordinator.SourceDevice != null)
                    && (DeviceSwitchCoordinator.SourceDevice.FormFactor != device.FormFactor))
                {
                    return false;
                }

                return true;
            }, destinationDeviceMessage, destinationDeviceHeadline, destinationDeviceDescription);

            var navContent = AddNavigationContent(this._sideContentViewModel, DestinationDeviceSelectionViewModel, true);


            navContent.CanNavigateBackward = false;
            navContent.CanNavigateForward = false;
            navContent.IsManualForwardNavigationAllowed = false;

            // Default device updates go straight to the coordinator, without the destination lock
            // that ChangeDestinationDevice applies.
            DestinationDeviceSelectionViewModel.OnDefaultDeviceUpdated += (device) =>
            {
                DeviceSwitchCoordinator.ChangeDestinationDevice(device);
            };

            // On entry, the kept selection is cleared and set again, so handling tied to a
            // SelectedDevice change runs once more for the same device before the list is
            // refreshed.
            navContent.OnNavigatedOnto += (s, e) =>
            {
                DestinationDeviceSelectionViewModel.IsActive = true;
                var selectedDevice = DestinationDeviceSelectionViewModel.SelectedDevice;
                if (selectedDevice != null)
                {
                    DestinationDeviceSelectionViewModel.SelectedDevice = null;
                    DestinationDeviceSelectionViewModel.SelectedDevice = selectedDevice;
                }
                DestinationDeviceSelectionViewModel.RefreshConnectedDevices();
            };
            navContent.OnNavigatedAway += (s, e) => { DestinationDeviceSelectionViewModel.IsActive = false; };

            DestinationDeviceSelectionViewModel.OnDeviceSelected += (device) =>
            {
                navContent.CanNavigateForward = false;
                _dialogController.SetActiveDeviceDialogs(device);
            };

            // Only LegacyDeviceMigration changes the destination here. In the manual switch the
            // destination comes from the initial page, and this handler only advances when a
            // device is selected while this page is visible.
            DestinationDeviceSelectionViewModel.OnDeviceChanged += (device) =>
            {
                if ((DestinationDeviceSelectionViewModel.SelectedDevice == null)
                    || (device != DestinationDeviceSelectionViewModel.SelectedDevice.Device))
                {
                    return;
                }

                if (NavigationFlowControl.ActiveContent != navContent)
                {
                    return;
                }

                if (this.SubType == WizardSubType.LegacyDeviceMigration)
                {
                    ChangeDestinationDevice(device);
                }

                if ((device != null) && (navContent == NavigationFlowControl.ActiveContent))
                {
                    NavigationFlowControl.NavigateNext(this);
                }
            };
            // When the default device criteria hold, it returns the destination progress page, so
            // the selection is passed by. Otherwise, with no default device, any presumed
            // selection is cleared.
            navContent.SetNavigateOntoHandler(() =>
            {
                if (this.DestinationDeviceSelectionViewModel.IsDefaultDeviceCriteriaSatisfied)
                {
                    return this.NavigationItems[DestinationDeviceOperationProgressViewModel];
                }
                else
                {
                    //If default device is not connected, deselect presumed selection.
                    if (DestinationDeviceSelectionViewModel.DefaultDevice == null)
                    {
                        DestinationDeviceSelectionViewModel.SelectedDevice = null;
                    }

                    return null;
                }
            });

        }

        /// <summary>
        /// Builds the destination operation page. Its onto handler jumps straight to the final
        /// result, with null results, when the operation cannot start; otherwise the operation
        /// starts once the page is entered.
        /// </summary>
        private void CreateDestinationDeviceOperationViewModel()
        {
            DestinationDeviceOperationProgressViewModel = new DestinationDeviceOperationProgressViewModel();
            var navContent = AddNavigationContent(_sideContentViewModel, DestinationDeviceOperationProgressViewModel, false);

            navContent.CanNavigateForward = false;
            navContent.CanNavigateBackward = false;
            navContent.ShouldSkipBackward = true;

            // Each visit resets the destination error page to skipped in both directions and
            // clears its previous state.
            navContent.SetNavigateOntoHandler(() =>
            {
                this.NavigationItems[DestinationDeviceOperationErrorViewModel].ShouldSkipBackward = true;
                this.NavigationItems[DestinationDeviceOperationErrorViewModel].ShouldSkipForward = true;
                DestinationDeviceOperationErrorViewModel.Reset();

                if (!this.DestinationDeviceOperationProgressViewModel.CanStartDeviceOperation())
                {
                    FinalResultViewModel.SetOperationResults(null);
                    return NavigationItems[this.FinalResultViewModel];
                }

                return null;
            });

            navContent.OnNavigatedOnto += (sender, args) =>
            {
                this.DestinationDeviceOperationProgressViewModel.StartDeviceOperation(cancellationEnabled => { navContent.CanCancel = cancellationEnabled; });
            };

            // After the operation, errors unskip the error page; without errors, the results go to
            // the final page instead. NavigateNext then runs in both cases, and the error page
            // stays skipped unless errors unskipped it.
            this.DestinationDeviceOperationProgressViewModel.OnOperationCompleted += (sender, args) =>
            {
                DestinationDeviceOperationErrorViewModel.SetOperationResults(this.DestinationDeviceOperationProgressViewModel.OperationResults, true);
                if (DestinationDeviceOperationErrorViewModel.HasErrors)
                {
                    this.NavigationItems[DestinationDeviceOperationErrorViewModel].ShouldSkipForward = false;
                }
                else if (FinalResultViewModel != null)
                {
                    FinalResultViewModel.SetOperationResults(this.DestinationDeviceOperationProgressViewModel.OperationResults);
                }

                base.NavigationFlowControl.NavigateNext(this);
            };
            
            // Cancelling this page cancels the operation instead of ending the wizard, since its
            // wrapper was made non-cancellable.
            navContent.OnCancelled += (sender, args) =>
                                      this.DestinationDeviceOperationProgressViewModel.CancelDeviceOperation();

            navContent.CanCancel = true;
        }

        /// <summary>
        /// Mirrors the source error page: Retry navigates back, forward is disabled, and the page
        /// stays skipped unless the destination completion handler clears its forward skip.
        /// </summary>
        private void CreateDestinationDeviceOperationErrorViewModel()
        {
            DestinationDeviceOperationErrorViewModel = new DeviceOperationErrorViewModel(true);
            var navContent = AddNavigationContent(this._sideContentViewModel, DestinationDeviceOperationErrorViewModel, true);
            DestinationDeviceOperationErrorViewModel.OnRetry += (s, p) => { NavigationFlowControl.NavigateBack(null); };
            navContent.ShouldSkipBackward = true;
            navContent.ShouldSkipForward = true;
            navContent.CanNavigateForward = false;
            navContent.CanNavigateBackward = true;
            navContent.PageNumberingMode = NavigationContentViewModel.NumberingMode.CustomTotal;
        }

        /// <summary>
        /// Last page. Going back is disabled, and on entry it turns off forward navigation and
        /// enables finishing; the flow control's OnFinished, wired in the constructor, then runs
        /// Finish.
        /// </summary>
        private void CreateDeviceSwitchFinalResultViewModel()
        {
            FinalResultViewModel = new DeviceSwitchFinalResultViewModel();

            var finalResultNavContent = AddNavigationContent(this._sideContentViewModel, FinalResultViewModel, false);

            finalResultNavContent.OnNavigatedOnto += (s, e) =>
            {
                finalResultNavContent.CanNavigateForward = false;
                finalResultNavContent.IsManualForwardNavigationAllowed = false;
                finalResultNavContent.CanFinish = true;
            };
            finalResultNavContent.CanNavigateBackward = false;

        }
        //==============================================
    }
}

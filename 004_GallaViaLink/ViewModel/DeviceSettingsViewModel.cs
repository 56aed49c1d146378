/*
 * Presents one device in the shell: its connection state, software versions, image, memory and
 * battery readings, and commands to forget the device, pull its logs into the log folder and open
 * that folder. Each device operation here (status refresh, saving the device name, pulling logs)
 * is wrapped in a work item from the device's WorkFactory and handed to its WorkScheduler, and the
 * work item's callback checks the acquisition result before touching the device and reports
 * failures as notifications. Status readings are refreshed when the content is activated and then
 * by a repeating two-minute timer, with TryRefreshDeviceStatus preventing overlapping or
 * too-frequent refreshes. The CreateLog flag and its ManualResetEvent mark a log download in
 * progress, gate the create-log command and let other threads wait through WaitForLogs. Dispose
 * detaches the device and activation handlers and disposes the timer.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Events;
using Unity;
using Torrora.Common.Utilities.Notification;
using CalneVio.Common;
using CalneVio.Common.Constants;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.PolicyManager;
using CalneVio.Shell.Resources;
using CalneVio.Shell.Views;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Provides a UI representation of the device status and commands.
    /// </summary>
    public class DeviceSettingsViewModel : ApplicationContentViewModel, IDeviceClient, ISchedulerClient
    {
        /// <summary>
        /// The device this view model shows, set once in the constructor and read everywhere else
        /// through CurrentDevice.
        /// </summary>
        IDevice _device;
        /// <summary>
        /// Backing value for DeviceOnline, kept in step with the device by HandleDeviceOnlineUpdate
        /// so the create-log command can be re-queried when it flips.
        /// </summary>
        bool _deviceOnline;

        /// <summary>
        /// Displayed bundle and platform versions, filled by UpdateSoftwareVersion and never left
        /// blank once it has run.
        /// </summary>
        string _currentSRversion;
        string _currentOSVersion;

        MemoryController _memoryController;
        bool _createLog;
        /// <summary>
        /// Cancellation source for the status-refresh work item; a new one is created on every
        /// UpdateDeviceData call.
        /// </summary>
        CancellationTokenSource _deviceStatusRefreshCancelToken;
        /// <summary>
        /// The status-refresh work item in flight; its callback sets it back to null when it
        /// finishes, and TryRefreshDeviceStatus reads it so a second refresh is not scheduled while
        /// one is still running.
        /// </summary>
        IWorkItem _deviceStatusUpdateWorkItem;
        /// <summary>
        /// Fixed at two minutes in SetupDeviceStatusRefreshTimer and used both as the timer period
        /// and as the minimum gap between refreshes.
        /// </summary>
        TimeSpan _deviceStatusRefreshInterval;
        /// <summary>
        /// Time the last successful status read finished; it starts as DateTime.MinValue, so the
        /// first TryRefreshDeviceStatus always passes the interval check, and it is only set after
        /// the agent calls succeed, so a failed read is retried on the next tick.
        /// </summary>
        DateTime _lastDeviceStatusRefreshTime;
        /// <summary>
        /// Also serves as the lock object in TryRefreshDeviceStatus.
        /// </summary>
        System.Timers.Timer _deviceStatusRefreshTimer;

        /// <summary>
        /// Last values read from the handheld agent; the battery level is stored as a fraction
        /// between 0 and 1 rather than a percentage.
        /// </summary>
        long _flashSize;
        long _freeApplicationMemory;
        double _batteryLevel;

        #region IDevice Client implementation

        /// <summary>
        /// IDeviceClient Name property implementation.
        /// </summary>
        public string Name
        {
            get { return "DeviceSettingsViewModel"; }
        }

        /// <summary>
        /// Return the status information of this class.
        /// </summary>
        public string Status
        {
            get { return "DeviceSettingsView Status"; }
        }

        /// <summary>
        /// Method LoadOperationContextString.
        /// </summary>
        bool IDeviceClient.LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            // Return false because no LoadOperationContextString need to support.
            return false;
        }

        #endregion

        #region Device Management

        /// <summary>
        /// Get the current device object
        /// </summary>
        public IDevice CurrentDevice
        {
            get
            {
                return _device;
            }
        }

        public PairViewModel PairViewModel { get; set; }

        public string ConnectionState
        {
            get
            {
                // A null device falls through to the connected text; only a known device that
                // reports itself offline shows as disconnected.
                if(CurrentDevice != null && !CurrentDevice.IsOnline)
                {
                    return Language.DeviceStatusDisconnected;
                }
                return Language.DeviceStatusConnected;
            }
        }

        public static string GetDeviceImageGenericUri(IDevice device)
        {
            // Target or ActiveSync theoretically may not have a device available as this viewmodel may be constructed prior to a
            // device being available. Return a generic icon
            if(device == null)
            {
                // With no device at all a PC-style generic image is returned.
                return "/CalneVio.Common;Component/Resources/cs_pc_generic_162.png";
            }

            // Phone and any form factor not listed share the same generic image; only PDA has its
            // own.
            switch(device.FormFactor)
            {
                case DeviceFormFactor.Phone:
                    return "/CalneVio.Common;Component/Resources/cs_bb_generic_162.png";

                case DeviceFormFactor.PDA:
                    return "/CalneVio.Common;Component/Resources/cs_pb_generic_162.png";

                default:
                    return "/CalneVio.Common;Component/Resources/cs_bb_generic_162.png";
            }
        }

        public string DeviceImageGenericUri
        {
            get
            {
                return GetDeviceImageGenericUri(CurrentDevice);
            }
        }

        public bool DeviceOnline
        {
            get { return _deviceOnline; }
            private set
            {
                _deviceOnline = value;
                // Commands are re-queried on every assignment because CreatLogCommand can only run
                // while DeviceOnline is true; without this its enabled state would not follow the
                // connection.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Get the SR version of device
        /// </summary>
        public string CurrentSRVersion
        {
            get { return _currentSRversion; }
            private set
            {
                // Equal values are ignored so that repeated UpdateSoftwareVersion calls do not
                // raise PropertyChanged each time.
                if (_currentSRversion == value)
                {
                    return;
                }

                _currentSRversion = value;
                OnPropertyChanged("CurrentSRVersion");
            }
        }

        /// <summary>
        /// Get the OS version of device
        /// </summary>
        public string CurrentOSVersion
        {
            get { return _currentOSVersion; }
            private set
            {
                if (_currentOSVersion == value)
                {
                    return;
                }

                _currentOSVersion = value;
                OnPropertyChanged("CurrentOSVersion");
            }
        }

        public ImageSource DeviceImage
        {
            get
            {
                ImageSource deviceImage = null;

                // The device's own image is preferred; the generic image for its form factor is
                // used when the device, its characteristics or the image itself is missing.
                if (CurrentDevice != null && CurrentDevice.Characteristics != null)
                {
                    deviceImage = CurrentDevice.Characteristics.DeviceImage;
                }

                if (deviceImage == null)
                {
                    // A new BitmapImage is built on each read of this property whenever the
                    // fallback is needed.
                    deviceImage = new BitmapImage(new Uri(this.DeviceImageGenericUri, UriKind.RelativeOrAbsolute));
                }

                return deviceImage;
            }
        }

        /// <summary>
        /// Gets a value indicating whether WifiSettings are supported for the connected device.
        /// </summary>
        public bool WifiSettingsSupported
        {
            // True only for an Android device that is not a PDA; false when there is no device.
            get { return (_device != null) && (_device.OsType == DeviceOsType.Android) && (_device.FormFactor != DeviceFormFactor.PDA); }
        }

        public ICommand ForgetDeviceCommand { get; set; }

        #region Logs



        /// <summary>
        /// Creates the log command.
        /// </summary>
        /// <value>
        /// The create log command.
        /// </value>
        public CommandBase CreatLogCommand { get; set; }

        /// <summary>
        /// Opens the log folder command.
        /// </summary>
        /// <value>
        /// The open log folder command.
        /// </value>
        public CommandBase OpenLogsFolderCommand { get; set; }

        #endregion


        #endregion

        private void InitializeCommands()
        {
            // Forgetting is handed to the shared application command with this device as its
            // parameter.
            ForgetDeviceCommand = new CommandBase(p =>
            {
                CalneVio.Common.Commands.ApplicationCommands.ApplicationForgetDevice.Execute(_device);
            });

            // The can-execute check goes through CreateLogCanExecute, which the setters of
            // DeviceOnline and CreateLog cause to be re-queried.
            CreatLogCommand = new CommandBase(p =>
            {
                CreateLogExecute();
            },
                p =>
                {
                    return CreateLogCanExecute();
                });

            OpenLogsFolderCommand = new CommandBase(p =>
                                                        {
                                                            OpenLogsFolderCommandExecute();
                                                        });
        }

        public MemoryViewModel MemoryBar
        {
            get;
            private set;
        }

        internal void HandleDeviceOnlineUpdate()
        {
            // Only assign on a real change, since the DeviceOnline setter invalidates command
            // state on every assignment.
            if (DeviceOnline == CurrentDevice.IsOnline)
            {
                return;
            }

            DeviceOnline = CurrentDevice.IsOnline;
        }

        public DeviceSettingsViewModel(IDevice device, int deviceOrdinal)
            : base(deviceOrdinal)
        {
            // The device is stored before SubscribeToEvents, which attaches handlers to
            // CurrentDevice and so needs a non-null device.
            _device = device;

            SubscribeToEvents();

            // The controller drives this memory bar; UpdateDeviceMemory shows it and forwards new
            // figures to it.
            MemoryBar = new MemoryViewModel();
            _memoryController = new MemoryController(MemoryBar);

            if (DesktopPolicy.WifiDesktopEnabled)
            {
                // PairViewModel stays null unless the Wi-Fi desktop policy is on, so anything
                // bound to it has to cope with null.
                PairViewModel = new PairViewModel(device);
            }

            // Starts a first status read straight away if the device is online; otherwise nothing
            // is read until a later refresh finds it online.
            UpdateDeviceData();
            InitializeCommands();
        }

        internal void DeviceAttributeChangedEventHandler(IDeviceAttributeChangedEventData attributeChange)
        {
            // The aggregator event is raised for every device, so changes for other devices are
            // ignored.
            if (!attributeChange.Device.Equals(CurrentDevice))
            {
                return;
            }

            // Versions are refreshed on any attribute change, but the online state only when the
            // changed attribute is connection info.
            UpdateSoftwareVersion();

            if (DeviceAttributeChangeItem.ConnectionInfoAvailable == attributeChange.ChangedAttribute)
            {
                HandleDeviceOnlineUpdate();
            }
        }

        public bool HasRunOneWayPimSync()
        {
            // GetLastPimImport returns DateTime.MinValue, whose year is 1, when nothing usable is
            // stored, so a year above 1 means an import date was recorded.
            return LegacyPimImportUtil.GetLastPimImport(_device).Year > 1;
        }

        private void OnUpdateDeviceNameToDevice(object sender, EventArgs e)
        {
            // PDA devices do not get their name saved.
            if (CurrentDevice.FormFactor == DeviceFormFactor.PDA)
            {
                return;
            }

            IDevice device;
            // The sender has to be the current device; anything else is logged and ignored.
            if (sender is IDevice)
            {
                device = sender as IDevice;
                if (!device.Equals(CurrentDevice))
                {
                    LogService.Logger.ErrorFormat("The device name change event is not for current device ({0}).", CurrentDevice);
                    return;
                }
            }
            else
            {
                LogService.Logger.Error("The device name change sender object is not valid.");
                return;
            }

            // Resolved before the work item is built so the callback can raise notifications
            // through it.
            INotifier notifier = DesktopApplication.Resolver.Resolve<INotifier>();
            CancellationTokenSource eventTokenSource = new CancellationTokenSource();
            // The name is saved as a scheduled device operation; the callback receives the
            // acquired device, a cancellation token and the acquisition result.
            IWorkItem workItem = CurrentDevice.WorkFactory.CreateDeviceOperationWorkItem(
                                                            this,
                                                            "Save Device Name",
                                                            null,
                                                            TransportType.Any,
                                                            true,
                                                            WorkType.Execute,
                                                            (dev, token, result) =>
                {
                    // If the device could not be acquired, warn and stop without calling
                    // SaveDeviceName.
                    if (result != DeviceAcquireResult.Success)
                    {
                        LogService.Logger.InfoFormat("Schedule the save device name for device ({0}) result is failed.", CurrentDevice);

                        notifier.Notify(new NotificationMessage
                        {
                            Target = CurrentDevice,
                            Title = Language.SaveDeviceNameErrorHeader,
                            Message = Language.SaveDeviceNameErrorContent,
                            Severity = NotificationSeverity.Warning
                        });

                        return;
                    }

                    LogService.Logger.DebugFormat("Saving device name for device ({0}).", CurrentDevice);
                    // SaveDeviceName gets the work item's token, and a false result is reported
                    // with the same warning.
                    if (!dev.SaveDeviceName(token))
                    {
                        LogService.Logger.ErrorFormat("Save device name failed for device ({0}).", CurrentDevice);

                        notifier.Notify(new NotificationMessage
                        {
                            Target = CurrentDevice,
                            Title = Language.SaveDeviceNameErrorHeader,
                            Message = Language.SaveDeviceNameErrorContent,
                            Severity = NotificationSeverity.Warning
                        });

                        return;
                    }

                    LogService.Logger.DebugFormat("Save device name completed for device ({0}).", CurrentDevice);
                }, eventTokenSource.Token);


            // A null work item and a rejected schedule raise the same warning as failures inside
            // the callback, so every failure path shows one message.
            if (workItem != null)
            {
                LogService.Logger.InfoFormat("Schedule the save device name for device ({0}).", CurrentDevice);
                if (!CurrentDevice.WorkScheduler.Schedule(workItem))
                {
                    LogService.Logger.ErrorFormat("Schedule save device name work for device ({0}) failed.", CurrentDevice);

                    notifier.Notify(new NotificationMessage
                    {
                        Target = CurrentDevice,
                        Title = Language.SaveDeviceNameErrorHeader,
                        Message = Language.SaveDeviceNameErrorContent,
                        Severity = NotificationSeverity.Warning
                    });

                    return;
                }
            }
            else
            {
                LogService.Logger.ErrorFormat("Can't save device name work for device ({0}).", CurrentDevice);
                notifier.Notify(new NotificationMessage
                {
                    Target = CurrentDevice,
                    Title = Language.SaveDeviceNameErrorHeader,
                    Message = Language.SaveDeviceNameErrorContent,
                    Severity = NotificationSeverity.Warning
                });
                return;
            }
        }

        internal void UpdateDeviceMemory(MemoryArgs memoryArgs)
        {
            // The bar is made visible before the new figures are forwarded to it.
            _memoryController.ShowMemoryBar();

            // both the CurrentDeviceStorage and the Memory message should/need to be forwarded
            _memoryController.OnMemoryChanged(this, memoryArgs);

        }

        private void UpdateSoftwareVersion()
        {
            // With no device both versions are cleared here, and the checks below then replace
            // them with the unavailable text.
            if (_device == null)
            {
                CurrentSRVersion = string.Empty;
                CurrentOSVersion = string.Empty;
            }
            else
            {
                CurrentSRVersion = _device.BundleVersion;
                CurrentOSVersion = _device.PlatformVersion;
            }

            // Blank or whitespace-only versions are shown as InformationUnavailable instead of an
            // empty field.
            if (string.IsNullOrWhiteSpace(CurrentSRVersion))
            {
                CurrentSRVersion = Language.InformationUnavailable;
            }

            if (string.IsNullOrWhiteSpace(CurrentOSVersion))
            {
                CurrentOSVersion = Language.InformationUnavailable;
            }
        }

        void OnDevicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any device property change refreshes both version strings.
            UpdateSoftwareVersion();
        }



        internal void OpenLogsFolderCommandExecute()
        {
            string folderPath = ConstantFolders.LogFileLocation.ToString();
            // Explorer is started on the log folder; nothing waits for it to exit.
            Process.Start(new ProcessStartInfo { FileName = "explorer.exe", Arguments = folderPath });
        }

        /// <summary>
        /// Signalled while no log download is running; it starts signalled so WaitForLogs returns
        /// at once before any log is requested.
        /// </summary>
        ManualResetEvent logEvent = new ManualResetEvent(true);

        private bool CreateLog
        {
            get { return _createLog; }
            set
            {
                // Setting the same value again does nothing, so the event is not reset twice or
                // set early.
                if (_createLog == value)
                {
                    return;
                }

                _createLog = value;

                // True resets the event so WaitForLogs blocks; false sets it and releases any
                // waiters.
                if (value)
                {
                    logEvent.Reset();
                }
                else
                {
                    logEvent.Set();
                }

                //check if the dispatcher needs to be invoked

                if (Thread.CurrentThread == this.Dispatcher.Thread)
                {
                    CommandManager.InvalidateRequerySuggested();
                }
                else
                {
                    // CreateLog is set back to false from work item callbacks that may not run on
                    // the UI thread, so the command re-query is invoked synchronously on the
                    // dispatcher in that case.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        CommandManager.InvalidateRequerySuggested();
                    }));
                }
            }
        }

        /// <summary>
        /// Make the thread wait for Logs to complete processing.
        /// </summary>
        public void WaitForLogs()
        {
            // Blocks the caller until CreateLog goes back to false, or returns at once when no
            // download is running.
            logEvent.WaitOne();
        }

        private void CreateLogExecute()
        {
            // Checked again here because CreateLogExecute can be reached while a download is
            // already running or the device is offline.
            if (!CreateLogCanExecute())
            {
                return;
            }
            // Set before anything is scheduled so the command is disabled and WaitForLogs blocks;
            // every exit path below sets it back to false.
            CreateLog = true;
            StringBuilder logName = new StringBuilder();
            // The file name is "Device", the PIN, "-", then year, month, day, hour, minute and
            // second with no separators or zero padding, and ".pb"; month 3 adds "3", not "03", so
            // names vary in length.
            logName.Append("Device");
            logName.Append(CurrentDevice.PIN.ToString());
            logName.Append("-");
            DateTime now = DateTime.Now;
            logName.Append(now.Year.ToString());
            logName.Append(now.Month.ToString());
            logName.Append(now.Day.ToString());
            logName.Append(now.Hour.ToString());
            logName.Append(now.Minute.ToString());
            logName.Append(now.Second.ToString());
            logName.Append(".pb");

            // Only used for logging; the callback rebuilds the same path from logName.
            string logFileName = Path.Combine(ConstantFolders.LogFileLocation.ToString(), logName.ToString());

            LogService.Logger.InfoFormat("Get the device logs, save to ({0}).", logFileName);

            var notificationService = DesktopApplication.Resolver.Resolve<Common.Notifications.INotificationsService>();
            // The progress model goes both to the work item and to the download handler, which
            // replaces its CancelCommand with one that sets the handler's cancelled flag.
            var progress = new ProgressViewModel
                {
                    CancelEnabled = true,
                    ToastDescription = Language.CreateLogHeader
                };

            CancellationTokenSource eventTokenSource = new CancellationTokenSource();
            // The handler's DownloadLogsProgress returns false once that flag or the token is set,
            // and GetLogs receives the handler to report progress through.
            DeviceDownloadLogsEventHandler downloadLogsEvent = new DeviceDownloadLogsEventHandler(progress, eventTokenSource.Token);

            IWorkItem workItem = CurrentDevice.WorkFactory.CreateDeviceOperationWorkItem(
                                                                this,
                                                                Language.GetLogs,
                                                                progress,
                                                                TransportType.Any,
                                                                CurrentDevice.IsOnline,
                                                                WorkType.Execute,
                                                                (device, token, result) =>
                {
                    INotifier notifier = DesktopApplication.Resolver.Resolve<INotifier>();
                    // If the device could not be acquired, warn and clear the flag without
                    // downloading.
                    if (result != DeviceAcquireResult.Success)
                    {
                        notifier.Notify(new NotificationMessage
                        {
                            Target = CurrentDevice,
                            Title = Language.GetLogErrorHeader,
                            Message = Language.GetLogErrorContent,
                            Severity = NotificationSeverity.Warning
                        });
                        CreateLog = false;
                        return;
                    }

                    // Cancel may already have been pressed before the device was acquired; then no
                    // download is started.
                    if (downloadLogsEvent.IsCancelled)
                    {
                        LogService.Logger.Info("Create device log is cancelled.");
                        notifier.Notify(new NotificationMessage
                        {
                            Target = CurrentDevice,
                            Title = Language.GetLogCancelled,
                            Severity = NotificationSeverity.Warning
                        });
                        CreateLog = false;
                        return;
                    }

                    LogService.Logger.Info("Start to get the device logs.");
                    // A false result from GetLogs is split into a user cancel and a real failure
                    // by checking the handler's flag.
                    if (CurrentDevice.GetLogs(Path.Combine(ConstantFolders.LogFileLocation.ToString(), logName.ToString()), downloadLogsEvent))
                    {
                        LogService.Logger.InfoFormat("Get the device logs successful, location: {0}.", logFileName);
                    }
                    else if (downloadLogsEvent.IsCancelled)
                    {
                        LogService.Logger.Info("Create device log is cancelled.");
                        notifier.Notify(new NotificationMessage
                        {
                            Target = CurrentDevice,
                            Title = Language.GetLogCancelled,
                            Severity = NotificationSeverity.Error
                        });
                    }
                    else
                    {
                        LogService.Logger.ErrorFormat("Get the device logs failed for device ({0}).", CurrentDevice);
                        notifier.Notify(new NotificationMessage
                        {
                            Target = device,
                            Title = Language.GetLogErrorHeader,
                            Message = Language.GetLogErrorContent,
                            Severity = NotificationSeverity.Warning
                        });
                    }

                    // Success and both failure branches end here, so the command is re-enabled and
                    // waiters released.
                    CreateLog = false;
                }, eventTokenSource.Token);

            // Failures to build or schedule the work item report through INotificationsService
            // rather than INotifier, and both clear CreateLog.
            if (workItem != null)
            {
                LogService.Logger.InfoFormat("Schedule the download logs for device ({0}).", CurrentDevice);
                if (!CurrentDevice.WorkScheduler.Schedule(workItem))
                {
                    LogService.Logger.ErrorFormat("Schedule download logs work for device ({0}) failed.", CurrentDevice);
                    CreateLog = false;
                    notificationService.Notify(CurrentDevice, Language.GetLogErrorHeader, Language.GetLogErrorContent, null, NotificationSeverity.Warning);
                    return;
                }
            }
            else
            {
                LogService.Logger.ErrorFormat("Can't create the download logs work for device ({0}).", CurrentDevice);
                CreateLog = false;
                notificationService.Notify(CurrentDevice, Language.GetLogErrorHeader, Language.GetLogErrorContent, null, NotificationSeverity.Warning);
                return;
            }
        }

        private bool CreateLogCanExecute()
        {
            // The command runs only for an online device with no log download in progress.
            return DeviceOnline
                   && !CreateLog;
        }

        private void SetupDeviceStatusRefreshTimer()
        {
            // setup the timer for device status refreshing
            _deviceStatusRefreshTimer = new System.Timers.Timer();

            // every 2 minutes
            _deviceStatusRefreshInterval = new TimeSpan(0, 2, 0);
            // Two minutes gives an interval of 120000 milliseconds.
            _deviceStatusRefreshTimer.Interval = _deviceStatusRefreshInterval.TotalMilliseconds;
            // AutoReset keeps the timer firing until it is stopped on deactivation.
            _deviceStatusRefreshTimer.AutoReset = true;
            // Elapsed is raised on a thread-pool thread, so ticks can overlap with activation
            // calls; TryRefreshDeviceStatus serialises them with a lock.
            _deviceStatusRefreshTimer.Elapsed += (sender, e) =>
                {
                    TryRefreshDeviceStatus();
                };
        }

        protected void UpdateDeviceData()
        {
            // With no device or an offline device no work is scheduled and
            // _deviceStatusUpdateWorkItem keeps its previous value.
            if ((CurrentDevice == null) || (!CurrentDevice.IsOnline))
            {
                return;
            }


            // A fresh cancellation source is created for each refresh.
            _deviceStatusRefreshCancelToken = new CancellationTokenSource();
            _deviceStatusUpdateWorkItem = CurrentDevice.WorkFactory.CreateDeviceOperationWorkItem(
                                                                this,
                                                                "Refresh device status",
                                                                null,
                                                                TransportType.Any,
                                                                true,
                                                                WorkType.Execute,
                                                                (device, token, result) =>
                                                                {
                                                                    // Returning here skips clearing
                                                                    // _deviceStatusUpdateWorkItem at the end, so
                                                                    // TryRefreshDeviceStatus relies on the item's
                                                                    // IsCompleted flag instead.
                                                                    if (result != DeviceAcquireResult.Success)
                                                                    {
                                                                        return;
                                                                    }

                                                                    try
                                                                    {
                                                                        // The agent service is loaded with the work item's
                                                                        // token before hardware and status are read.
                                                                        IHandheldAgentService agentService = device.GetHandheldAgentService(
                                                                                                                            token, HandheldAgentLoadType.Additional);

                                                                        IDeviceHardware hardware = agentService.GetDeviceHardware();
                                                                        IDeviceStatus status = agentService.GetDeviceStatus();

                                                                        _freeApplicationMemory = (long)status.FreeApplicationSpace;
                                                                        _flashSize = (long)hardware.FlashSize;
                                                                        // A reported battery level of 85 becomes 0.85.
                                                                        _batteryLevel = status.BatteryLevel / 100d; // need to convert from percentages to a double between 0 and 1

                                                                        // mark that the refresh completed
                                                                        _lastDeviceStatusRefreshTime = DateTime.Now;

                                                                        // These notifications are raised from the callback's
                                                                        // thread, while the memory update below is queued
                                                                        // onto the dispatcher.
                                                                        OnPropertyChanged("FreeApplicationMemory");
                                                                        OnPropertyChanged("BatteryLevel");
                                                                        // The new memory figures are sent, tagged with the
                                                                        // device PIN, through the shared
                                                                        // DeviceMemoryInformationUpdated command.
                                                                        DispatcherActionBeginInvoke(() => CalneVio.Common.Commands.InternalCommands.DeviceMemoryInformationUpdated.Execute(
                                                                            new MemoryEventArgs(device.PIN, new MemoryArgs(_flashSize, _freeApplicationMemory))));
                                                                    }
                                                                    catch (DeviceConnectionException exception)
                                                                    {
                                                                        // Connection errors are logged with their error code
                                                                        // and other exceptions are logged as well; neither
                                                                        // updates the refresh time, so the next attempt
                                                                        // runs.
                                                                        LogService.Logger.ErrorFormat(
                                                                            "UpdateDeviceData DeviceConnectionException exception: detail error = {0}, message: {1}",
                                                                            exception.ErrorCode,
                                                                            exception.Message);
                                                                    }
                                                                    catch (Exception exception)
                                                                    {
                                                                        LogService.Logger.Error("UpdateDeviceData exception", exception);
                                                                    }

                                                                    // mark end of the refresh
                                                                    _deviceStatusUpdateWorkItem = null;
                                                                }, _deviceStatusRefreshCancelToken.Token);

            CurrentDevice.WorkScheduler.Schedule(_deviceStatusUpdateWorkItem);
        }

        private void TryRefreshDeviceStatus()
        {
            // lockTaken makes sure Monitor.Exit is only called when Enter actually took the lock.
            bool lockTaken = false;
            try
            {
                // The timer object is the lock, so timer ticks and activation calls take turns
                // through this check.
                System.Threading.Monitor.Enter(_deviceStatusRefreshTimer, ref lockTaken);

                // if is still within the interval, just skip this refresh
                if ((DateTime.Now - _lastDeviceStatusRefreshTime) <= _deviceStatusRefreshInterval)
                {
                    // If the last successful refresh finished 90 seconds ago it is skipped; at 150
                    // seconds the check passes.
                    return;
                }

                // if the refresh is still under progress, don't submit the request
                // current work item could notify completed or interrupted, all should be fine.
                IWorkItem currentWorkItem = _deviceStatusUpdateWorkItem;
                // A work item that exists and is not completed is still running, so no new one is
                // scheduled.
                if ((currentWorkItem != null) && (!currentWorkItem.IsCompleted))
                {
                    return;
                }

                // Scheduled inside the lock so two callers cannot both pass the checks and
                // schedule two refreshes.
                UpdateDeviceData();
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_deviceStatusRefreshTimer);
                }
            }
        }

        private void DeviceStatusManagement_OnApplicationContentActivated(object sender, EventArgs args)
        {
            // The timer starts and an immediate refresh is tried, but reactivating within two
            // minutes of the last refresh skips it.
            _deviceStatusRefreshTimer.Start();
            TryRefreshDeviceStatus();
        }

        private void DeviceStatusManagement_OnApplicationContentDeactivated(object sender, EventArgs args)
        {
            // Ticks stop while the content is inactive and resume on the next activation.
            _deviceStatusRefreshTimer.Stop();
        }

        private void SubscribeToEvents()
        {
            // The timer has to exist before the activation handlers are attached, because
            // activation starts it.
            SetupDeviceStatusRefreshTimer();
            ApplicationContentActivated += DeviceStatusManagement_OnApplicationContentActivated;
            ApplicationContentDeactivated += DeviceStatusManagement_OnApplicationContentDeactivated;

            var eventAggregator = DesktopApplication.Resolver.Resolve<IEventAggregator>();
            // ThreadOption.UIThread delivers DeviceAttributeChangedEventHandler on the UI thread.
            eventAggregator.GetEvent<DeviceAttributesChangedEvent>().Subscribe(DeviceAttributeChangedEventHandler, ThreadOption.UIThread);

            // These device handlers reference this view model until UnSubscribeFromEvents removes
            // them.
            CurrentDevice.PropertyChanged += OnDevicePropertyChanged;
            CurrentDevice.FriendlyNameUpdateToDevice += OnUpdateDeviceNameToDevice;
        }

        private void UnSubscribeFromEvents()
        {
            CurrentDevice.PropertyChanged -= OnDevicePropertyChanged;

            ApplicationContentActivated -= DeviceStatusManagement_OnApplicationContentActivated;
            ApplicationContentDeactivated -= DeviceStatusManagement_OnApplicationContentDeactivated;
            CurrentDevice.FriendlyNameUpdateToDevice -= OnUpdateDeviceNameToDevice;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnSubscribeFromEvents();
                // The timer is only disposed on the disposing path, after the activation handlers
                // that start it are removed.
                _deviceStatusRefreshTimer.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Shell.Resources;
using CalneVio.Shell.Views;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// View model for the status bar at the bottom.
    /// </summary>    
    public class ApplicationStatusBarViewModel : ViewModelBase
    {
        private ApplicationNotificationsController _controller;
        private DeviceWorkItemViewModel _activeWorkNotifications;
        private CaltaNoViewModel _mbbvm;
        /// <summary>
        /// Set by property change handlers and consumed by the timer, so a burst of changes causes
        /// one refresh per tick.
        /// </summary>
        private bool _needsUpdate;
        private List<DeviceViewContentController> _deviceVMs = new List<DeviceViewContentController>();

        /// <summary>
        /// The current syndicated work notification
        /// </summary>        
        public DeviceWorkItemViewModel ActiveWorkNotifications
        {
            get
            {
                return _activeWorkNotifications;
            }

            set
            {
                if (_activeWorkNotifications == value)
                {
                    return;
                }

                _activeWorkNotifications = value;

                OnPropertyChanged("ActiveWorkNotifications");
            }
        }        

        /// <summary>
        /// True if we should show the work notifications string
        /// </summary>
        public bool ShowWorkNotifications { get { return !_mbbvm.GlobalUiLocked; } }

        /// <summary>
        /// The model of all the application notifications
        /// </summary>
        public ApplicationNotificationsViewModel Notifications { get; private set; }        

        /// <summary>
        /// The command runs when we want to display all of the notifications used.
        /// </summary>
        public ICommand ShowNotificationsCommand { get; set; }

        private void InitializeCommands()
        {
            ShowNotificationsCommand = new CommandBase(p =>
            {
                _controller.ShowNotifications();
            });
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicationStatusBarViewModel(CaltaNoViewModel mbbvm, ApplicationNotificationsViewModel notifications, ApplicationNotificationsController controller)
        {
            _mbbvm = mbbvm;
            _controller = controller;
            this.ViewSource = new ApplicationStatusBarView() { DataContext = this };
            // ShowWorkNotifications is derived from the main view model's lock, so it is
            // re-announced whenever that lock changes.
            _mbbvm.GlobalUiLockChanged += (s, e) => { OnPropertyChanged("ShowWorkNotifications"); };
            Notifications = notifications;
            InitializeCommands();

            // create the update timer, we poll from the view models to update, this is the easiest way
            // to handle the update of the syndication
            DispatcherTimer updateTimer = new DispatcherTimer();
            updateTimer.Interval = new TimeSpan(100000); // 10,000 ticks per millisecond, every 10ms
            // DispatcherTimer ticks on the UI thread, so the refresh and the
            // ActiveWorkNotifications setter run there.
            updateTimer.Tick += (s, e) =>
            {
                try
                {
                    if (_needsUpdate)
                    {
                        RefreshSyndicatedNotification();
                        // Cleared only after a successful refresh. If the refresh throws, the flag
                        // stays set and the next tick tries again.
                        _needsUpdate = false;
                    }
                }
                catch (Exception ex)
                {
                    LogService.Logger.Error("Unepxected exception in ApplicationStatusBarViewModel refresh: \n" + ex);
                }
            };
            updateTimer.Start();
        }

        internal void AddDesktop(DeviceViewContentController vm)
        {
            // desktops don't participate in syndication
        }

        internal void AddDevice(DeviceViewContentController vm)
        {
            lock (_deviceVMs)
            {
                _deviceVMs.Add(vm);
                // Every change on a device's work view model triggers a refresh. This subscription
                // is undone in RemoveDesktopOrDevice.
                vm.WorkViewModel.PropertyChanged += OnNotificationVMPropertyChanged;
                _needsUpdate = true;
            }
        }

        internal void RemoveDesktopOrDevice(DeviceViewContentController vm)
        {
            lock (_deviceVMs)
            {
                _deviceVMs.Remove(vm);
                // Drops the shown item if it belonged to the removed device, so the status bar
                // never keeps a removed device's work.
                if (_activeWorkNotifications == vm.WorkViewModel)
                {
                    this.ActiveWorkNotifications = null;
                }
                _needsUpdate = true;
                vm.WorkViewModel.PropertyChanged -= OnNotificationVMPropertyChanged;
            }
        }

        void OnNotificationVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // we should only need to check if sync activity has changed, but this is simpler
            _needsUpdate = true;
        }

        /// <summary>
        /// Keeps the current item while it still shows work. Otherwise the first device in add
        /// order that shows work is chosen; there is no rotation between devices.
        /// </summary>
        private void RefreshSyndicatedNotification()
        {
            // if we were masquerading as an active activity but actually stopped, ditch our masquerading.
            if (_activeWorkNotifications != null && !_activeWorkNotifications.ShowWorkContent)
                this.ActiveWorkNotifications = null;

            // if we've got nothing, go find something to show
            if (_activeWorkNotifications == null)
            {
                lock (_deviceVMs)
                {
                    foreach (DeviceViewContentController vm in _deviceVMs)
                    {
                        if (vm.WorkViewModel.ShowWorkContent)
                        {
                            this.ActiveWorkNotifications = vm.WorkViewModel;
                            break;
                        }
                    }
                }
            }
        }
    }
}

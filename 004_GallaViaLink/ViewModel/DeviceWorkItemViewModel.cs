/*
 * Tracks the work item currently scheduled for a device and exposes its progress, whether the work
 * content is shown, and a cancel command. The scheduler's change event is moved onto the UI thread
 * and stored through WorkItem. That setter rewires the progress subscription and sets or clears
 * the Working flag on the controller's CurrentDeviceState, and RefreshEverything then decides
 * whether to show content. Percentage changes on the current progress are re-raised as
 * ProgressPercentageChanged, which DeviceTabViewModel uses to refresh its tab. _workItemLock
 * guards replacing the item against reads of its progress.
 */
using System;
using System.ComponentModel;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Notification;
using CalneVio.Common.Handlers;
using CalneVio.Services.Device;
using CalneVio.Shell.Model;
using System.Windows.Input;
using System.Windows;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Common;
using CalneVio.Services;
using System.Diagnostics.CodeAnalysis;
using log4net;
using Torrora.Common.Filesystem;
using CalneVio.Common.Notifications;
using System.Windows.Controls;
using CalneVio.Common.Commands;

namespace CalneVio.Shell.ViewModel
{
    public class DeviceWorkItemViewModel : ViewModelBase
    {
        public DeviceViewContentController DeviceViewModel { get; private set; }

        private readonly object _workItemLock;

        /// <summary>
        /// Set once a cancel is issued so the command disables itself; reset whenever a new work
        /// item, or null, is assigned.
        /// </summary>
        private bool _cancelled;

        public INotifyProgress Progress
        {
            get
            {
                lock (_workItemLock)
                {
                    // Yields the current item's Progress, or null when there is no item.
                    return WorkItem != null && WorkItem.Progress != null ? WorkItem.Progress : null;
                }
            }
        }

        private IWorkItem _workItem;
        public IWorkItem WorkItem
        {
            get
            {
                return _workItem;
            }
            set
            {
                // Unhooking the old progress before replacing the item stops the previous item's
                // percentage changes from still raising this view model's event.
                lock (_workItemLock)
                {
                    if(_workItem != null && _workItem.Progress != null)
                    {
                        _workItem.Progress.PropertyChanged -= OnProgressPercentageChanged;
                    }
                    _workItem = value;
                    _cancelled = false;
                    if(_workItem != null && _workItem.Progress != null)
                    {
                        _workItem.Progress.PropertyChanged += OnProgressPercentageChanged;                        
                    }
                }

                if(_workItem != null)
                {
                    // Working is one bit of a flags value, so the other state bits are kept when
                    // it is set or cleared.
                    DeviceViewModel.CurrentDeviceState |= DeviceState.Working;
                }
                else
                {
                    DeviceViewModel.CurrentDeviceState &= ~DeviceState.Working;
                }

                OnPropertyChanged("Progress");
            }
        }

        private bool _showWorkContent;
        public bool ShowWorkContent
        {
            get
            {
                return _showWorkContent;
            }
            set
            {
                if(_showWorkContent == value)
                {
                    return;
                }
                _showWorkContent = value;
                OnPropertyChanged("ShowWorkContent");
            }
        }

        public ICommand CancelCurrentOperationCommand { get; set; }

        private void InitializeCommands()
        {
            // Execute marks the operation cancelled before asking the progress to cancel, passing
            // this view model as the requester. CanExecute is false once cancelled, when there is
            // no progress, or when the progress reports that it cannot be cancelled.
            CancelCurrentOperationCommand = new CommandBase(
                    p =>
                    {
                        var progress = Progress;
                        if(progress != null)
                        {
                            _cancelled = true;
                            progress.Cancel(this);
                        }
                    },
                    p =>
                    {
                        var progress = Progress;
                        if(_cancelled)
                        {
                            return false;
                        }
                        if(progress == null)
                        {
                            return false;
                        }
                        return progress.CanBeCancelled;
                    });
        }

        public event EventHandler ProgressPercentageChanged;

        public DeviceWorkItemViewModel(DeviceViewContentController deviceViewModel)
        {
            DeviceViewModel = deviceViewModel;
            // The lock object must exist before the scheduler subscription, because a change event
            // sets WorkItem, which locks on it.
            _workItemLock = new object();
            deviceViewModel.DeviceWorkScheduler.WorkItemChangedEvent += OnWorkItemChangedEvent;
            InitializeCommands();
        }

        private void OnProgressPercentageChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProgressPercentage")
            {
                Eventer.Raise(this, ProgressPercentageChanged);
            }
        }

        private void OnWorkItemChangedEvent(object sender, IWorkItem workItem)
        {
            // Off the UI thread, the method re-queues itself on the dispatcher and returns, so the
            // assignment and refresh below always run on the dispatcher thread.
            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OnWorkItemChangedEvent(sender, workItem);
                }));
                return;
            }

            WorkItem = workItem;
            // CanExecute depends on the new progress and the reset cancel flag, so WPF is asked to
            // requery its commands.
            CommandManager.InvalidateRequerySuggested();
            RefreshEverything();
        }

        internal void RefreshEverything()
        {
            var showContent = false;
            lock (_workItemLock)
            {
                // Content is shown for any progress except an AggregateProgressViewModel whose
                // ShowProgress is false. For example, a plain progress object shows content, while
                // an aggregate with ShowProgress false hides it. The result is applied after the
                // lock is released, so property-change handlers do not run while it is held.
                if(_workItem != null && _workItem.Progress != null)
                {
                    var amp = _workItem.Progress as AggregateProgressViewModel;
                    if(amp == null || amp.ShowProgress)
                    {
                        showContent = true;
                    }
                }
            }

            ShowWorkContent = showContent;
        }
    }
}

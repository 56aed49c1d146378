/*
 * Runs a queued list of device-switch operations one after another on a background task and keeps
 * the view model bound to the running operation's progress. Callers add operations with
 * AddOperation, then call StartDeviceOperation, which returns at once; results pile up in
 * OperationResults and OnOperationCompleted fires on the dispatcher when the loop ends. The
 * running operation's description, body and details are copied into this object's own properties,
 * so the UI binds here rather than to each operation. CancelDeviceOperation sets a flag checked
 * between operations and cancels the aggregate Progress. A lock keeps the bodies of start and
 * cancel from interleaving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Models;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    internal class DeviceOperationProgressViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept in the order added, which is the order they run; AddOperation also registers each
        /// one's progress with Progress, so the aggregate covers all of them.
        /// </summary>
        private readonly List<DeviceSwitchOperationModel> _operations = new List<DeviceSwitchOperationModel>();

        private IDevice _device;
        private string _operationDescription;
        private string _operationDescriptionBody;
        private string _operationDetails;
        /// <summary>
        /// Held by both StartDeviceOperation and CancelDeviceOperation, so checking and setting the
        /// in-progress and cancelled flags in one never interleaves with the other.
        /// </summary>
        private readonly Object _deviceOperationLock = new Object();
        /// <summary>
        /// Raised only by CancelDeviceOperation; the constructor points it at Progress.Cancel.
        /// </summary>
        private EventHandler _onDeviceOperationCancelled;

        /// <summary>
        /// Raised once per run, after the loop ends, whether operations succeeded, failed or were
        /// skipped by cancellation.
        /// </summary>
        public EventHandler OnOperationCompleted;

        public DeviceOperationProgressViewModel()
        {
            Progress = new AggregateProgressViewModel();
            // Cancel starts enabled; during a run each operation's CanBeCancelled overwrites this
            // before it starts.
            Progress.CancelEnabled = true;
            _onDeviceOperationCancelled += (sender, args) => Progress.Cancel(this);
        }

        public IDevice Device
        {
            get { return _device; }
            set
            {
                // A new device builds a fresh image view model and null clears it; the image
                // property has no notifying setter, so its change is raised here alongside Device.
                _device = value;
                if (value != null)
                {
                    DeviceImageViewModel = new DeviceImageViewModel(value) { UseAsLeftHandContent = false };
                }
                else
                {
                    DeviceImageViewModel = null;
                }
                OnPropertyChanged("Device");
                OnPropertyChanged("DeviceImageViewModel");
            }
        }

        public DeviceImageViewModel DeviceImageViewModel { get; private set; }

        public AggregateProgressViewModel Progress { get; private set; }

        public string OperationDescription
        {
            get { return _operationDescription; }
            private set { _operationDescription = value; OnPropertyChanged("OperationDescription"); }
        }

        public string OperationDescriptionBody
        {
            get { return _operationDescriptionBody; }
            private set { _operationDescriptionBody = value; OnPropertyChanged("OperationDescriptionBody"); }
        }

        public string OperationDetails
        {
            get { return _operationDetails; }
            private set { _operationDetails = value; OnPropertyChanged("OperationDetails"); }
        }

        /// <summary>
        /// A new list on each start; one entry per operation that ran, either its own result or an
        /// error entry, and none for operations skipped after cancellation.
        /// </summary>
        public List<DeviceSwitchOperationResult> OperationResults { get; private set; }

        /// <summary>
        /// Set true by StartDeviceOperation and false by the background task after the loop;
        /// CancelDeviceOperation only acts while it is true.
        /// </summary>
        public bool IsDeviceOperationInProgress { get; set; }

        public bool IsDeviceOperationCancelled { get; set; }

        /// <summary>
        /// Null models are ignored and never reach the list or the aggregate progress.
        /// </summary>
        public void AddOperation(DeviceSwitchOperationModel operationModel)
        {
            if (null != operationModel)
            {
                _operations.Add(operationModel);
                Progress.AddProgressNotifier(operationModel.OperationProgress);
            }
        }

        /// <summary>
        /// StartDeviceOperation repeats this check and returns false when it fails.
        /// </summary>
        public bool CanStartDeviceOperation()
        {
            return _operations.Count > 0;
        }

        /// <summary>
        /// Returns true once the task is queued, not when the work finishes;
        /// enableCancellationAction is called whenever a running operation's CanBeCancelled
        /// changes.
        /// </summary>
        public bool StartDeviceOperation(Action<bool> enableCancellationAction)
        {
            lock (_deviceOperationLock)
            {
                // Cleared first so a cancellation left over from an earlier run does not stop this
                // one.
                IsDeviceOperationCancelled = false;
                if (null != _operations && _operations.Count > 0)
                {
                    IsDeviceOperationInProgress = true;
                    OperationResults = new List<DeviceSwitchOperationResult>();
                    // Work runs off the calling thread, so the property setters below raise change
                    // notifications from the task's thread.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        foreach (var operation in _operations)
                        {
                            // Checked only between operations: with three queued and a cancel
                            // during the second, the second runs to its end, the third is skipped
                            // and OperationResults holds two entries.
                            if (IsDeviceOperationCancelled)
                            {
                                LogService.Logger.Debug("Stop executing remaining device operations due to cancellation");
                                break;
                            }
                            if (null != operation)
                            {
                                try
                                {
                                    // Initial texts are copied before hooking the handler so the
                                    // view shows this operation even if its progress never raises
                                    // a change.
                                    Progress.CancelEnabled = operation.OperationProgress.CanBeCancelled;
                                    OperationDescription = operation.OperationProgress.Description;
                                    OperationDescriptionBody = operation.OperationProgress.DescriptionBody;
                                    OperationDetails = operation.OperationProgress.Details;

                                    // Forwards later text and cancellability changes of this
                                    // operation only; it is removed in the finally below, so a
                                    // finished operation stops updating this view model.
                                    PropertyChangedEventHandler operationProgressChangedEventHandler =
                                        (sender, propertyChangedArgs) =>
                                        {
                                            if (null != operation)
                                            {
                                                switch (propertyChangedArgs.PropertyName)
                                                {
                                                    case ("Description"):
                                                        OperationDescription = operation.OperationProgress.Description;
                                                        break;
                                                    case ("DescriptionBody"):
                                                        OperationDescriptionBody = operation.OperationProgress.DescriptionBody;
                                                        break;
                                                    case ("Details"):
                                                        OperationDetails = operation.OperationProgress.Details;
                                                        break;
                                                    case ("CanBeCancelled"):
                                                        // Changes here go to the caller's callback;
                                                        // Progress.CancelEnabled is set only once, before
                                                        // the operation starts.
                                                        enableCancellationAction(operation.OperationProgress.CanBeCancelled);
                                                        break;
                                                }
                                            }
                                        };

                                    // These operations might take a while to complete.  We'll modify the status for entertainment purposes
                                    operation.OperationProgress.PropertyChanged += operationProgressChangedEventHandler;
                                    try
                                    {
                                        // Blocks the task thread; the next operation starts only
                                        // after this returns or throws.
                                        var operationResult = operation.PerformOperation();
                                        OperationResults.Add(operationResult);
                                    }
                                    finally
                                    {
                                        // Unhook progress event
                                        operation.OperationProgress.PropertyChanged -= operationProgressChangedEventHandler;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogService.Logger.Error("Device operation failed.", ex);
                                    // A failing operation is logged and recorded as an error
                                    // result carrying the exception message, and the loop moves on
                                    // to the next operation.
                                    OperationResults.Add(new DeviceSwitchOperationResult().Add(DeviceSwitchOperationResult.ItemType.Error, ex.Message));
                                }
                            }
                        }
                        // Cleared outside the lock after the loop; from here CancelDeviceOperation
                        // returns false.
                        IsDeviceOperationInProgress = false;

                        // Passed to DispatcherActionBeginInvoke instead of being raised on the
                        // task thread, so completion handlers do not run on the worker.
                        DispatcherActionBeginInvoke(() => Eventer.Raise(this, OnOperationCompleted));
                    });

                    return true;
                }
            }

            // Reached only when no operations are queued; nothing starts and only the cancelled
            // flag has been reset.
            return false;
        }

        /// <summary>
        /// Returns true only during a run; the flag stops the loop before the next operation, and
        /// the raised handler calls Progress.Cancel on the aggregate progress.
        /// </summary>
        public bool CancelDeviceOperation()
        {
            lock (_deviceOperationLock)
            {
                if (IsDeviceOperationInProgress)
                {
                    IsDeviceOperationCancelled = true;
                    Eventer.Raise(this, _onDeviceOperationCancelled);
                    return true;
                }
            }

            return false;
        }
    }
}

/*
 * Holds the observable state of a running task: each setter stores its value and raises change
 * notification for bindings, and cancellation is one-way. Cancel sets IsCancelled, notifies,
 * raises Cancelled and then runs CancelCommand. The built-in command calls back into Cancel, which
 * the flag turns into a no-op.
 */
using System;
using System.Windows.Input;
using Torrora.Common.Utilities;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// The progress of a piece of work: percentage, texts, and cancellation that reaches the work
    /// (IsCancelled, the Cancelled event, and the cancel command, which an owner may replace to learn of the cancel).
    /// </summary>
    public class ProgressViewModel : ViewModelBase, INotifyProgress
    {
        private double _progressPercentage;
        private string _description;
        private string _descriptionBody;
        private string _details;
        private string _toastDescription;
        private bool _cancelEnabled;
        private bool _isCancelled;
        private ICommand _cancelCommand;

        public ProgressViewModel()
        {
            // Enabled only while CanBeCancelled, so the command turns off once cancelled or while
            // CancelEnabled is false.
            _cancelCommand = new CommandBase(p => Cancel(p), p => CanBeCancelled);
        }

        public event EventHandler Cancelled;

        public double ProgressPercentage
        {
            get { return _progressPercentage; }
            set { _progressPercentage = value; OnPropertyChanged("ProgressPercentage"); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        public string DescriptionBody
        {
            get { return _descriptionBody; }
            set { _descriptionBody = value; OnPropertyChanged("DescriptionBody"); }
        }

        public string Details
        {
            get { return _details; }
            set { _details = value; OnPropertyChanged("Details"); }
        }

        public string ToastDescription
        {
            get { return _toastDescription; }
            set { _toastDescription = value; OnPropertyChanged("ToastDescription"); }
        }

        public bool CancelEnabled
        {
            get { return _cancelEnabled; }
            set
            {
                _cancelEnabled = value;
                OnPropertyChanged("CancelEnabled");
                // CanBeCancelled is derived from this flag, so its change is announced as well.
                OnPropertyChanged("CanBeCancelled");
            }
        }

        public virtual bool CanBeCancelled
        {
            get { return _cancelEnabled && !_isCancelled; }
        }

        public bool IsCancelled
        {
            get { return _isCancelled; }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set { _cancelCommand = value; OnPropertyChanged("CancelCommand"); }
        }

        public virtual void Cancel(object sender)
        {
            // Only the first call does anything; IsCancelled is never reset.
            if (_isCancelled)
            {
                return;
            }
            // Set before the events and the command run, so handlers read IsCancelled as true and
            // a re-entrant Cancel returns at the check above.
            _isCancelled = true;
            OnPropertyChanged("IsCancelled");
            OnPropertyChanged("CanBeCancelled");
            EventHandler handler = Cancelled;
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
            // Runs whatever command CancelCommand holds at this moment without checking its
            // CanExecute, which by now is false for the built-in one.
            _cancelCommand.Execute(sender);
        }
    }
}

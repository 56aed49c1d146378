/*
 * Exposes several progress sources as one progress value. Each added notifier is watched, and
 * every change to its percentage recomputes the mean over all of them. Cancelling forwards the
 * cancel to each notifier before the base handles it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Torrora.Common.Utilities;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// The progress of several pieces of work as one: the average percentage; cancelling cancels them all.
    /// </summary>
    public class AggregateProgressViewModel : ProgressViewModel
    {
        private readonly List<INotifyProgress> _notifiers = new List<INotifyProgress>();

        /// <summary>True while there is progress to show.</summary>
        public bool ShowProgress
        {
            get { lock (_notifiers) { return _notifiers.Count > 0; } }
        }

        public void AddProgressNotifier(INotifyProgress notifier)
        {
            lock (_notifiers)
            {
                _notifiers.Add(notifier);
            }
            notifier.PropertyChanged += OnNotifierChanged;
            Update();
            OnPropertyChanged("ShowProgress");
        }

        public override void Cancel(object sender)
        {
            INotifyProgress[] notifiers;
            lock (_notifiers)
            {
                // Cancel runs on a snapshot outside the lock, so a notifier reacting to it does
                // not run while the list is locked.
                notifiers = _notifiers.ToArray();
            }
            foreach (INotifyProgress notifier in notifiers)
            {
                notifier.Cancel(sender);
            }
            base.Cancel(sender);
        }

        private void OnNotifierChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProgressPercentage")
            {
                Update();
            }
        }

        private void Update()
        {
            lock (_notifiers)
            {
                // Notifiers at 40 and 80 give 60. With none the value is 0, because Average throws
                // on an empty list.
                ProgressPercentage = _notifiers.Count == 0 ? 0 : _notifiers.Average(n => n.ProgressPercentage);
            }
        }
    }
}

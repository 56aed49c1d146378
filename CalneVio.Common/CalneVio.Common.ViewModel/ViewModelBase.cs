using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Base of the view models: property change notification, the dispatcher of the thread that created
    /// the view model, the view that shows it, and disposal.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private object _viewSource;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The dispatcher of the thread that created the view model.</summary>
        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        public virtual string DisplayName
        {
            get { return GetType().Name; }
        }

        /// <summary>The view that shows this view model.</summary>
        public object ViewSource
        {
            get { return _viewSource; }
            set
            {
                _viewSource = value;
                OnPropertyChanged("ViewSource");
            }
        }

        public bool IsDisposed { get; private set; }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>Runs the action on the view model's thread: at once when called there, queued otherwise.</summary>
        public void DispatcherActionBeginInvoke(Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
            }
        }

        public void Dispose()
        {
            if (!IsDisposed)
            {
                Dispose(true);
                IsDisposed = true;
            }
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

/*
 * Gives view models a helper to raise PropertyChanged for data binding.
 */
using System.ComponentModel;

namespace Bootstrapper
{
    /// <summary>
    /// Base implementation of the INotifyPropertyChanged plumbing
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string prop)
        {
            // Nothing is raised when no handler is attached; prop must match the property name
            // exactly for bindings to refresh.
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}

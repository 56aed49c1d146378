using System.ComponentModel;

namespace CalneVioHelper.Common
{
    /// <summary>
    /// The view model of the helper's hidden window, which plug-in modules receive.
    /// </summary>
    public class WindowsFormHostViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

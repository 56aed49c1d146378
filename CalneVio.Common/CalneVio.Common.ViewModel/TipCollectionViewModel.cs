/*
 * Exposes the tips and the first one whose IsValid is true, recomputed on every read of
 * CurrentTip.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// The tips; CurrentTip is the first valid one.
    /// </summary>
    public class TipCollectionViewModel : ViewModelBase
    {
        public TipCollectionViewModel()
        {
            Tips = new ObservableCollection<TipViewModel>();
        }

        public ObservableCollection<TipViewModel> Tips { get; private set; }

        public TipViewModel CurrentTip
        {
            get { return Tips.FirstOrDefault(t => t.IsValid); }
        }

        public void AddTip(TipViewModel tip)
        {
            Tips.Add(tip);
            // Any property change of an added tip re-announces CurrentTip; tips put straight into
            // Tips miss this subscription and AddTip's notification.
            tip.PropertyChanged += OnTipChanged;
            OnPropertyChanged("CurrentTip");
        }

        private void OnTipChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("CurrentTip");
        }
    }
}

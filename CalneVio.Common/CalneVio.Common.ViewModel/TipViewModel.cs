/*
 * A tip body with a validity flag; only a change of the flag notifies bindings.
 */
namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A tip; it shows while it is valid.
    /// </summary>
    public class TipViewModel : ViewModelBase
    {
        private bool _isValid;

        public string TipBody { get; set; }

        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                // Setting the same value raises nothing, so the collection does not re-announce
                // its current tip.
                if (_isValid == value)
                {
                    return;
                }
                _isValid = value;
                OnPropertyChanged("IsValid");
            }
        }
    }
}

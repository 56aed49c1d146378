namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// The side part of a wizard's page: a title and a text about the step.
    /// </summary>
    public class SideContentViewModel : ViewModelBase
    {
        private string _title;
        private string _text;

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; OnPropertyChanged("Text"); }
        }
    }
}

/*
 * Swaps the application content in the main part, keeping only the shown content active.
 */
namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Wireframe content that lays out one application content as its main part.
    /// </summary>
    public class ApplicationLayoutViewModel : ApplicationWireframeContentViewModel
    {
        public ApplicationContentViewModel ApplicationContent
        {
            get { return MainContent as ApplicationContentViewModel; }
        }

        public void SetApplicationContent(ApplicationContentViewModel content)
        {
            ApplicationContentViewModel previous = ApplicationContent;
            // Setting the same content again does nothing, so that content is not deactivated and
            // reactivated.
            if (previous == content)
            {
                return;
            }
            if (previous != null)
            {
                // The old content is deactivated before the new one is placed and activated, so
                // handlers see the old one inactive before the new one becomes active.
                previous.Deactivate();
            }
            MainContent = content;
            OnPropertyChanged("ApplicationContent");
            if (content != null)
            {
                content.Activate();
            }
        }
    }
}

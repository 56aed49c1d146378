namespace Bootstrapper
{
    /// <summary>
    /// A view model that the main window shows: activated when it is shown, deactivated when another replaces it.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Called after the view is current, so it may call SetView itself.
        /// </summary>
        void ActivateView();
        void DeactivateView();
    }
}

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Hands out dialog controllers for views embedded in the main window.
    /// </summary>
    public interface IInternalDesktopViewController
    {
        /// <summary>
        /// GalraTroLoginWizardViewModel calls this once per wizard and uses only the
        /// DialogCollection.
        /// </summary>
        IInternalDialogController CreateDialogController();
    }
}

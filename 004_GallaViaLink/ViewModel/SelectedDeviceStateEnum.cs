namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// The state of the device chosen on a device switch selection page.
    /// </summary>
    public enum SelectedDeviceStateEnum
    {
        /// <summary>
        /// NotSelected is the default value, 0.
        /// </summary>
        NotSelected,
        Connecting,
        Connected,
        PasswordRequired,
        ConnectionError,
        OobeRequired,
        BackupRestoreBlocked
    }
}

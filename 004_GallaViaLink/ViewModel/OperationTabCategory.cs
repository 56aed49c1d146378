namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// The groups that a device's operation tabs are listed under.
    /// </summary>
    public enum OperationTabCategory
    {
        /// <summary>
        /// The first member is the enum's default value, 0.
        /// </summary>
        DeviceOperationTabsAboveHomeTab,
        DeviceActionTabs,
        ItemTabs
    }
}

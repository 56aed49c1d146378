namespace CalneVio.AutoUpdate.Common
{
    /// <summary>
    /// Which side of the update hand-off a process is: the updater, or the desktop program (BBLink).
    /// </summary>
    public enum UpdateProcess
    {
        UPGRADE_PROCESS_NONE,
        BBLink
    }
}

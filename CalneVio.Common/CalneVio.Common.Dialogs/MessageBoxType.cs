namespace CalneVio.Common.Dialogs
{
    /// <summary>How an embedded message box looks.</summary>
    public enum MessageBoxType
    {
        Warning,
        Busy,
        ContentOnly,
        ContentNearButtons
    }
}

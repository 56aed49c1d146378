namespace CalneVio.Common.Dialogs
{
    /// <summary>The answer of an update message box.</summary>
    public enum UpdateMessageBoxResult
    {
        UpdateButton,
        CloseButton
    }
}

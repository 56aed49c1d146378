namespace CalneVio.Common.Dialogs
{
    /// <summary>A button of a dialog window: its text and the result it closes the dialog with.</summary>
    public class DialogButton
    {
        public DialogButton(string text, object result)
        {
            Text = text;
            Result = result;
            IsEnabled = true;
        }

        public string Text { get; private set; }
        public object Result { get; private set; }
        public bool IsEnabled { get; set; }
    }
}

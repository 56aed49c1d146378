namespace CalneVio.Common.Dialogs
{
    /// <summary>A button of a dialog window: its text and the result it closes the dialog with.</summary>
    public class DialogButton
    {
        public DialogButton(string text, object result)
            : this(text, result, false, false, null)
        {
        }

        public DialogButton(string text, object result, string automationId)
            : this(text, result, false, false, automationId)
        {
        }

        /// <param name="isCancel">Escape presses it</param>
        /// <param name="isDefault">Enter presses it</param>
        public DialogButton(string text, object result, bool isCancel, bool isDefault, string automationId)
        {
            Text = text;
            Result = result;
            IsCancel = isCancel;
            IsDefault = isDefault;
            AutomationId = automationId;
            IsEnabled = true;
        }

        public bool IsCancel { get; private set; }
        public bool IsDefault { get; private set; }
        public string AutomationId { get; private set; }

        public string Text { get; private set; }
        public object Result { get; private set; }
        public bool IsEnabled { get; set; }
    }
}

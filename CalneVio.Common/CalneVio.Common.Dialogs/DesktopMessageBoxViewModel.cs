/*
 * Fills a dialog window's buttons from a MessageBoxButton choice, and each button closes the
 * dialog with the matching MessageBoxResult.
 */
using System.Windows;
using CalneVio.Common.Resources;

namespace CalneVio.Common.Dialogs
{
    /// <summary>A dialog window with the buttons of a MessageBoxButton choice; its Result is a MessageBoxResult.</summary>
    public class DesktopMessageBoxViewModel : DesktopDialogViewModel
    {
        public DesktopMessageBoxViewModel(MessageBoxButton button)
        {
            // YesNo and YesNoCancel get Yes then No, and every other choice gets OK; Cancel is
            // appended for OKCancel and YesNoCancel. So YesNoCancel gives Yes, No, Cancel, and
            // OKCancel gives OK, Cancel.
            if (button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel)
            {
                Buttons.Add(new DialogButton(Language.Yes, MessageBoxResult.Yes));
                Buttons.Add(new DialogButton(Language.No, MessageBoxResult.No));
            }
            else
            {
                Buttons.Add(new DialogButton(Language.Ok, MessageBoxResult.OK));
            }
            if (button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel)
            {
                Buttons.Add(new DialogButton(Language.Cancel, MessageBoxResult.Cancel));
            }
        }
    }
}

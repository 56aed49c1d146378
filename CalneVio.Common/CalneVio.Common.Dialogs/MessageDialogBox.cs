/*
 * Shows modal dialog windows and returns the user's answer. Each method fills a
 * DesktopDialogViewModel with a title, texts, an image and buttons, shows it in a
 * DesktopDialogWindow through ShowDialog, and then reads the view model's Result. ImageFor maps a
 * MessageBoxImage to one of the library's icon resources.
 */
using System.Windows;

namespace CalneVio.Common.Dialogs
{
    /// <summary>
    /// Shows modal dialog windows.
    /// </summary>
    public static class MessageDialogBox
    {
        public static MessageBoxResult ShowMessage(string title, string header, string message, MessageBoxImage image, MessageBoxButton button)
        {
            DesktopMessageBoxViewModel viewModel = new DesktopMessageBoxViewModel(button)
            {
                Title = title,
                MessageText = header,
                ExplanationText = message,
                Image = ImageFor(image)
            };
            new DesktopDialogWindow(viewModel).ShowDialog();
            // When Result holds no MessageBoxResult (for example null), an OK-only box answers OK
            // and every other choice answers Cancel.
            return viewModel.Result is MessageBoxResult ? (MessageBoxResult)viewModel.Result
                : button == MessageBoxButton.OK ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Shows the message with the buttons; returns the result of the button pressed, or null.
        /// </summary>
        public static object ShowMessage(string title, string header, string message, MessageBoxImage image, DialogButton[] buttons)
        {
            // The header becomes the description and the message the explanation, with no custom
            // content. A NaN width leaves the window's width unset.
            return ShowContent(title, header, null, image, buttons, double.NaN, message);
        }

        /// <summary>
        /// Shows the content (a view model, shown through its view) with the buttons; returns the result of the button pressed, or null.
        /// </summary>
        public static object ShowContent(string title, string description, object content, MessageBoxImage image, DialogButton[] buttons, double width, string explanation)
        {
            DesktopDialogViewModel viewModel = new DesktopDialogViewModel
            {
                Title = title,
                MessageText = description,
                ExplanationText = explanation,
                Image = ImageFor(image),
                CustomContent = content
            };
            // buttons must not be null, or this loop throws; they are added in the order given.
            foreach (DialogButton button in buttons)
            {
                viewModel.Buttons.Add(button);
            }
            // Only the height is fitted to the content; the width is the one passed in.
            DesktopDialogWindow window = new DesktopDialogWindow(viewModel) { Width = width, SizeToContent = SizeToContent.Height };
            window.ShowDialog();
            return viewModel.Result;
        }

        private static string ImageFor(MessageBoxImage image)
        {
            // Hand and Stop share Error's value, and Exclamation shares Warning's, so they get the
            // same images. None gives no image, and Information, Question and any other value get
            // the info image.
            switch (image)
            {
                case MessageBoxImage.Error:
                    return "pack://application:,,,/CalneVio.Common;component/Resources/dialog_error_24x24.png";
                case MessageBoxImage.Warning:
                    return "pack://application:,,,/CalneVio.Common;component/Resources/dialog_warning_24x24.png";
                case MessageBoxImage.None:
                    return null;
                default:
                    return "pack://application:,,,/CalneVio.Common;component/Resources/dialog_info_24x24.png";
            }
        }
    }
}

/*
 * Code-behind for the main WPF window. Besides loading its markup, it has a key-down handler that
 * marks Tab presses made with Control held as handled, so later handlers never see them.
 */
using System.Windows;
using System.Windows.Input;

namespace CalneVio.AutoUpdate.View
{
    public partial class MainWindowView : Window
    {
        public MainWindowView()
        {
            InitializeComponent();
        }

        private void HandleKeyDownEvent(object sender, KeyEventArgs e)
        {
            bool isTab = e.Key == Key.Tab;
            ModifierKeys controlShift = ModifierKeys.Control | ModifierKeys.Shift;
            // Both modifier bits must be set, so Ctrl+Tab alone leaves this false.
            bool controlShiftTab = isTab && (Keyboard.Modifiers & controlShift) == controlShift;
            // This tests only the Control bit, so it also matches when Shift is held.
            bool controlTab = isTab && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

            // Keep Ctrl+Tab and Ctrl+Shift+Tab from switching tabs.
            if (controlShiftTab || controlTab)
            {
                e.Handled = true;
            }
        }
    }
}

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using CalneVio.Shell.Model;

namespace CalneVio.Shell.Controls
{
    public partial class NameEditControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// How the name has to be validated.
        /// </summary>
        public DisplayNameValidationType ValidationType
        {
            get { return _validationType; }
            set 
            { 
                _validationType = value;
                RaisePropertyChanged("ValidationType");
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public NameEditControl()
        {
            this.InitializeComponent();
            // While in edit mode the text box takes the mouse back whenever it loses capture, so a
            // click anywhere still reaches it and OnPreviewMouseDown can detect a click outside
            // its bounds.
            System.Windows.Input.Mouse.AddLostMouseCaptureHandler(NameTextBox, (s, e) =>
	            {
                    if(IsInEditMode)
                        NameTextBox.CaptureMouse();
	            });
            this.NameTextBox.Loaded += NameTextBox_Loaded;
            this.NameTextBox.KeyDown += NameTextBox_KeyDown;
            this.NameTextBox.PreviewTextInput += NameTextBox_PreviewTextInput;
            this.NameTextBox.LostKeyboardFocus += NameTextBox_LostKeyboardFocus;
            DataObject.AddPastingHandler(this.NameTextBox, NameTextBox_PastingHandler);
        }

        /// <summary>
        /// Handles after the display name has been loaded
        /// </summary>
        private void NameTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the caret after the last character so typing continues at the end of the loaded
            // name.
            if (this.NameTextBox.Text != null)
            {
                this.NameTextBox.CaretIndex = this.NameTextBox.Text.Length;
            }
        }

        /// <summary>
        /// Handles key down events.
        /// </summary>
        private void NameTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Return is left unhandled, so it still routes on after committing; Escape is
                // marked handled so it goes no further.
                ExitEditMode(false);
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                ExitEditMode(true);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles before a character is inserted into the display name.
        /// </summary>
        private void NameTextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Only the newly typed characters are checked, trimmed first, not the whole resulting
            // name; a failing character is dropped without a message.
            var error = DisplayNameValidation.ValidateDisplayName(ValidationType, e.Text.Trim(), true);
            // cancel (ignore) the key if it's not valid
            if (error != null)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles before text is pasted into the display name.
        /// </summary>
        private void NameTextBox_PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            // A paste without plain text is always cancelled, so only text can be pasted.
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                // Unlike typed input, pasted text is validated untrimmed.
                var error = DisplayNameValidation.ValidateDisplayName(ValidationType, Convert.ToString(e.DataObject.GetData(DataFormats.Text)), false);
                // cancel the paste action if it's not valid
                if (error != null)
                {
                    e.CancelCommand();
                }

            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Handles when focus is lost so we can exit edit mode.
        /// </summary>
        private void NameTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode)
            {
                ExitEditMode(false);
            }
        }

        /// <summary>
        /// Exits edit mode.
        /// </summary>
        /// <param name="revert">return the name to the original value</param>
        private void ExitEditMode(bool revert)
        {
            // no need to do anything if we're not in edit mode
            if (!IsInEditMode)
            {
                return;
            }

            // The flag is cleared before Text changes: the property callback releases capture, the
            // lost-capture handler no longer recaptures, and a focus loss or second call during
            // the rest of this method returns early.
            IsInEditMode = false;
            if (revert)
            {
                this.Text = _originalText;
            }
            else
            {
                // The edited name is passed through CorrectDisplayName together with the value at
                // entry, so it can be adjusted or replaced on commit.
                this.Text = DisplayNameValidation.CorrectDisplayName(ValidationType, this.Text, _originalText);
            }

            // Execute Done Command
            if (this._originalText != this.Text)
            {
                if (this.Command != null && this.Command.CanExecute(this.CommandParameter))
                {
                    this.Command.Execute(this.CommandParameter);
                }
            }
        }

        /// <summary>
        /// The new display name.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                this.SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Whether the text box for entering the new display name is visible.  
        /// Typically we're not in "edit mode", the normal state of things.
        /// </summary>
        public bool IsInEditMode
        {
            get
            {
                return (bool)GetValue(IsInEditModeProperty);
            }
            set
            {
                SetValue(IsInEditModeProperty, value);
            }
        }

        /// <summary>
        /// Handles while mouse is down
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the click that opens the editor goes no further.
            this.IsInEditMode = true;
            e.Handled = true;

            // remember we consumed a mouse-down event because we entered edit mode
            m_consumedMouseDownForEnterEditMode = true;
        }

        /// <summary>
        /// Handles notifying when the property changes
        /// </summary>
        private void RaisePropertyChanged(string prop)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(prop)); }
        }

        /// <summary>
        /// Property changed EventHandler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when the IsInEditMode property has changed.  Selects all 
        /// characters in the Name text bad and manages the mouse capture.
        /// </summary>
        private static void OnIsInEditModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            NameEditControl toggleEditControl = (NameEditControl)d;
            if ((bool)e.NewValue)
            {
                // Capture makes outside clicks reach the text box while editing.
                toggleEditControl.NameTextBox.CaptureMouse();
                toggleEditControl.NameTextBox.SelectAll();
                // The entry value is recorded only when the flag becomes true; the callback does
                // not run again for a repeated true, so the snapshot stays put.
                toggleEditControl._originalText = toggleEditControl.Text;
            }
            else
            {
                toggleEditControl.NameTextBox.ReleaseMouseCapture();
            }
        }

        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public object CommandParameter
        {
            get
            {
                return GetValue(CommandParameterProperty);
            }
            set
            {
                SetValue(CommandParameterProperty, value);
            }
        }

        private DisplayNameValidationType _validationType;
        /// <summary>
        /// Text defaults to an empty string, not null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(NameEditControl), new PropertyMetadata(""));
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(Boolean), typeof(NameEditControl), new PropertyMetadata(false, new PropertyChangedCallback(OnIsInEditModePropertyChanged)));
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(NameEditControl));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(NameEditControl));
        private string _originalText;
        private bool m_consumedMouseDownForEnterEditMode;

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsInEditMode)
            {
                var p = e.GetPosition(NameTextBox);

                // The position is relative to the text box; any point outside its width or height
                // commits the edit.
                if (p.X < 0 || p.Y < 0 || p.X > NameTextBox.ActualWidth || p.Y > NameTextBox.ActualHeight)
                {
                    ExitEditMode(false);
                }
            }
        }

        private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Swallows the mouse-up of the click that entered edit mode, then clears the flag.
            if (m_consumedMouseDownForEnterEditMode)
            {
                e.Handled = true;
                m_consumedMouseDownForEnterEditMode = false;
            }
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves are swallowed from that click until its mouse-up.
            if (m_consumedMouseDownForEnterEditMode)
            {
                e.Handled = true;
            }
        }
    }
}

/*
 * Backs the error screen. It holds a user-facing message and an internal detail message, and picks
 * its header from Strings by whether install or uninstall wording applies. The constructor stores
 * the owner and bootstrapper, creates CloseCommand and builds its view with itself as data
 * context. Callers fill it through SetError, which substitutes a generic text when the friendly
 * message is blank, and CloseCommand closes App.AppWindow.
 */
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;

namespace Bootstrapper.Views
{
    public class ErrorViewVM : ExplicitViewModelBase, IView
    {
        /// <summary>
        /// Created once in the constructor and returned by View for as long as this object lives.
        /// </summary>
        private ErrorViewV m_view;
        private string m_fullErrorMessage;
        private string m_internalErrorMessage;
        private bool m_installTerminology;

        private MainWindowVM m_owner;
        private BootstrapperApplication m_bootstrapper;

        public override object View
        {
            get
            {
                return this.m_view;
            }
        }

        /// <summary>
        /// Computed with no backing field, so the InstallTerminology setter must also announce this
        /// property for the header to refresh.
        /// </summary>
        public string ErrorHeader
        {
            get
            {
                return (this.InstallTerminology ? Strings.Error_Header_Install : Strings.Error_Header_Uninstall);
            }
        }

        public string FullErrorMessage
        {
            get { return this.m_fullErrorMessage; }
            set
            {
                if (this.m_fullErrorMessage == value) return;
                this.m_fullErrorMessage = value;
                this.RaisePropertyChanged("FullErrorMessage");
            }
        }

        public string InternalErrorMessage
        {
            get { return this.m_internalErrorMessage; }
            set
            {
                if (this.m_internalErrorMessage == value) return;
                this.m_internalErrorMessage = value;
                this.RaisePropertyChanged("InternalErrorMessage");
            }
        }

        public bool InstallTerminology
        {
            get { return this.m_installTerminology; }
            set
            {
                // Unlike the string setters, this raises both notifications even when the value is
                // unchanged.
                this.m_installTerminology = value;
                this.RaisePropertyChanged("InstallTerminology");
                this.RaisePropertyChanged("ErrorHeader");
            }
        }

        public ICommand CloseCommand { get; private set; }

        private void InitializeCommands()
        {
            this.CloseCommand = new CommandBase((p) => App.AppWindow.Close());
        }

        public ErrorViewVM(MainWindowVM owner, BootstrapperApplication ba)
        {
            this.m_owner = owner;
            this.m_bootstrapper = ba;
            this.InitializeCommands();
            this.m_view = new ErrorViewV() { DataContext = this };
        }

        #region IView Members

        public void ActivateView()
        {

        }

        public void DeactivateView()
        {
        }

        #endregion

        /// <summary>
        /// A whitespace-only message counts as blank. For example, a blank message with code 5
        /// becomes Error_GenericWithCode formatted with 5, and a blank message with code 0 becomes
        /// Error_Generic. The internal message is stored as given either way.
        /// </summary>
        public void SetError(string prettyErrorMessage, string internalErrorMessage, int code)
        {
            this.FullErrorMessage = prettyErrorMessage;
            this.InternalErrorMessage = internalErrorMessage;
            if (String.IsNullOrWhiteSpace(this.FullErrorMessage))
            {
                if (code != 0)
                    this.FullErrorMessage = String.Format(Strings.Error_GenericWithCode, code);
                else
                    this.FullErrorMessage = Strings.Error_Generic;
            }
        }
    }
}

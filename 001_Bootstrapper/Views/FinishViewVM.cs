/*
 * View model for the closing screen, created with its own FinishViewV whose DataContext it
 * becomes. Other views fill its caption and success list before it is shown. Its commands either
 * close the application window, or close it and then restart Windows. ActivateView and
 * DeactivateView do nothing, so its state stays as the last writer left it.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bootstrapper.Views
{
    public class FinishViewVM : ExplicitViewModelBase, IView
    {
        private FinishViewV m_view;
        private string m_completeCaption;
        private bool m_restartRequired;
        private List<SuccessItem> m_successItems;

        private MainWindowVM m_owner;
        private Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication m_bootstrapper;
        #region Public data-binding properties

        public override object View { get { return m_view; } }

        public string CompleteCaption
        { 
            get
            { 
                return m_completeCaption;
            }
            set
            {
                m_completeCaption = value;
                RaisePropertyChanged("CompleteCaption");
            }
        }

        public bool RestartRequired
        {
            get
            {
                return m_restartRequired;
            }
            set
            {
                m_restartRequired = value;
                RaisePropertyChanged("RestartRequired");
            }
        }

        public List<SuccessItem> SuccessItems
        {
            get
            {
                return m_successItems;
            }
            set
            {
                // Equality is by reference, so passing the same list again raises nothing, and a
                // list mutated in place does not refresh bindings.
                if (m_successItems == value) return;
                m_successItems = value;
                RaisePropertyChanged("SuccessItems");
            }
        }

        public ICommand CloseCommand { get; private set; }

        public ICommand RestartNowCommand { get; private set; }

        private void InitializeCommands()
        {
            CloseCommand = new CommandBase(p => {
                App.AppWindow.Close();
            });

            RestartNowCommand = new CommandBase(p =>
            {
                App.AppWindow.Close();

                // shutdown.exe with -r -t 00 asks Windows to restart with no delay; the process is
                // started without waiting for it.
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("shutdown.exe", "-r -t 00");
                System.Diagnostics.Process.Start(startInfo);
            });
        }
        #endregion

        public FinishViewVM(MainWindowVM owner, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication ba)
        {
            m_owner = owner;
            m_bootstrapper = ba;
            InitializeCommands();
            // Built after InitializeCommands because the command properties raise no change
            // notification; bindings read them when DataContext is set, and a view created earlier
            // would keep seeing null commands.
            m_view = new FinishViewV() { DataContext = this };
        }

        #region IView Members

        public void ActivateView()
        {
        }

        public void DeactivateView()
        {
        }

        #endregion
    }

    public class SuccessItem
    {
        public string Name { get; set; }
    }
}

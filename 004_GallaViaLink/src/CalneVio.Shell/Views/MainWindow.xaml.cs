namespace CalneVio.Shell.Views
{
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using Microsoft.Practices.Unity;
    using CalneVio.Common.ViewModel;
    using CalneVio.Shell.ViewModel;

    /// <summary>
    /// The desktop's main window: shows the main view model's content where it was last left.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly WindowSettings _windowSettings;

        public MainWindow(IUnityContainer unityContainer, MainWindowViewModel viewModel)
        {
            UnityContainer = unityContainer;
            InitializeComponent();
            DataContext = viewModel;

            _windowSettings = new WindowSettings(this);
            _windowSettings.Reload();
            if (_windowSettings.Position != Rect.Empty)
            {
                Left = _windowSettings.Position.Left;
                Top = _windowSettings.Position.Top;
                Width = _windowSettings.Position.Width;
                Height = _windowSettings.Position.Height;
            }
            if (_windowSettings.State == WindowState.Maximized)
            {
                WindowState = WindowState.Maximized;
            }

            Closing += (s, e) =>
            {
                _windowSettings.Position = RestoreBounds;
                _windowSettings.State = WindowState;
                _windowSettings.Save();
            };
        }

        public IUnityContainer UnityContainer { get; private set; }

        public IntPtr HWnd
        {
            get { return new WindowInteropHelper(this).Handle; }
        }
    }
}

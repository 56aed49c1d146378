using System.Windows.Input;

namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// An item of the tray icon's menu, placed by its order.
    /// </summary>
    public class TrayMenuItem
    {
        public TrayMenuItem(string header, int order)
        {
            Header = header;
            Order = order;
        }

        public string Header { get; private set; }
        public int Order { get; private set; }
        public ICommand Command { get; set; }
    }
}

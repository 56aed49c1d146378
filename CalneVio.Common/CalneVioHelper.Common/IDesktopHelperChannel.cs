using System.ServiceModel;
using CalneVio.Services.WindowState;

namespace CalneVioHelper.Common
{
    /// <summary>
    /// The tray helper's WCF service: the desktop program tells it the state of its window.
    /// </summary>
    [ServiceContract]
    public interface IDesktopHelperChannel
    {
        [OperationContract]
        void NotifyDesktopWindowStateChange(DesktopWindowState windowState);
    }
}

using System.ServiceModel;
using CalneVio.Services.WindowState;

namespace CalneVioHelper.Common
{
    /// <summary>
    /// The desktop program's WCF service: the tray helper asks it to change the state of its window.
    /// </summary>
    [ServiceContract]
    public interface IDesktopChannel
    {
        [OperationContract]
        void RequestWindowStateChange(DesktopWindowState windowState);
    }
}

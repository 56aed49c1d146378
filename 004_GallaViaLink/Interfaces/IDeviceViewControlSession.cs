namespace CalneVio.Shell.Interfaces
{
    using System;
    using CalneVio.Common.ViewModel;

    /// <summary>
    /// A hold on a device's view that blocks it with other content until it is disposed.
    /// </summary>
    public interface IDeviceViewControlSession : IDisposable
    {
        bool GlobalSplat { get; set; }

        /// <summary>
        /// Overloads for the two content view model kinds; the bool result is passed back to the
        /// caller.
        /// </summary>
        bool BlockView(ApplicationWireframeContentViewModel blockingContentViewModel);

        bool BlockView(ApplicationContentViewModel blockingContentViewModel);
    }
}

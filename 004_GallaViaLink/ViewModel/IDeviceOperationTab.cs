/*
 * Describes a tab by its id, order and layout; a holder that reads ShowSplat can subscribe to
 * ShowSplatChanged to learn when it changes.
 */
namespace CalneVio.Shell.ViewModel
{
    using System;
    using CalneVio.Common.ViewModel;

    /// <summary>
    /// One operation tab of a device's view.
    /// </summary>
    public interface IDeviceOperationTab
    {
        string Id { get; }

        int OrderIndex { get; }

        bool ShowSplat { get; }

        ApplicationLayoutViewModel LayoutContent { get; }

        ApplicationWireframeContentViewModel View { get; }

        EventHandler<DeviceOperationTabActivationArgs> OnActivated { get; }

        event EventHandler ShowSplatChanged;
    }
}

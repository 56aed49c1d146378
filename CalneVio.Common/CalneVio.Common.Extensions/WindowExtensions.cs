using System.Windows;
using System.Windows.Interop;

namespace CalneVio.Common.Extensions
{
    public static class WindowExtensions
    {
        /// <summary>Sets how the window is rendered (software only when hardware acceleration is off).</summary>
        public static void SetRenderMode(this Window window, RenderMode renderMode)
        {
            HwndSource source = PresentationSource.FromVisual(window) as HwndSource;
            if (source != null && source.CompositionTarget != null)
            {
                source.CompositionTarget.RenderMode = renderMode;
            }
        }
    }
}

// Stand-in for Prism 4's regions (Microsoft.Practices.Prism.Regions); see stubs/Prism in the README.
using System.Windows;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>Keeps the named regions of a view; a view is given its manager by the attached property.</summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager), null);

        /// <summary>
        /// Prism throws ArgumentNullException for a null target; this stub throws
        /// NullReferenceException.
        /// </summary>
        public static void SetRegionManager(DependencyObject target, IRegionManager value)
        {
            target.SetValue(RegionManagerProperty, value);
        }

        public static IRegionManager GetRegionManager(DependencyObject target)
        {
            return (IRegionManager)target.GetValue(RegionManagerProperty);
        }
    }
}

// Stand-in for Prism 4's regions (Microsoft.Practices.Prism.Regions); see stubs/Prism in the README.
namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>Keeps the named regions of a view.</summary>
    public interface IRegionManager
    {
    }
}

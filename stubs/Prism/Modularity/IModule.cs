// Stand-in for Prism 4's modularity (Microsoft.Practices.Prism.Modularity); see stubs/Prism in the README.
namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A module that the bootstrapper initializes.</summary>
    public interface IModule
    {
        void Initialize();
    }
}

// Stand-in for Prism 4's modularity (Microsoft.Practices.Prism.Modularity); see stubs/Prism in the README.
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>The modules the bootstrapper initializes.</summary>
    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
        void Initialize();
    }
}

// Stand-in for Prism 4's modularity (Microsoft.Practices.Prism.Modularity); see stubs/Prism in the README.
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>Modules added in code.</summary>
    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> _modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules
        {
            get { return _modules; }
        }

        public ModuleCatalog AddModule(string moduleName, string moduleType)
        {
            _modules.Add(new ModuleInfo(moduleName, moduleType));
            return this;
        }

        public virtual void Initialize()
        {
        }
    }
}

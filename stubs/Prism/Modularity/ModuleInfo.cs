// Stand-in for Prism 4's modularity (Microsoft.Practices.Prism.Modularity); see stubs/Prism in the README.
namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A module's name and its type's assembly-qualified name.</summary>
    public class ModuleInfo
    {
        public ModuleInfo(string name, string type)
        {
            ModuleName = name;
            ModuleType = type;
        }

        /// <summary>
        /// Prism's setters are public; here both are read-only.
        /// </summary>
        public string ModuleName { get; private set; }
        public string ModuleType { get; private set; }
    }
}

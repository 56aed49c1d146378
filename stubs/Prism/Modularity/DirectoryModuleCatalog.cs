// Stand-in for Prism 4's modularity (Microsoft.Practices.Prism.Modularity); see stubs/Prism in the README.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>Modules added in code, and the IModule types of the assemblies in a folder.</summary>
    public class DirectoryModuleCatalog : ModuleCatalog
    {
        public string ModulePath { get; set; }

        public override void Initialize()
        {
            if (string.IsNullOrEmpty(ModulePath) || !Directory.Exists(ModulePath))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(ModulePath, "*.dll"))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(file);
                }
                catch (BadImageFormatException)
                {
                    // Not a .NET assembly (a module's native library): skipped.
                    continue;
                }
                foreach (Type type in assembly.GetExportedTypes()
                    .Where(t => typeof(IModule).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
                {
                    AddModule(type.Name, type.AssemblyQualifiedName);
                }
            }
        }
    }
}

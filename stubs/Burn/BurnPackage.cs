// Stand-in for the WiX Burn engine: a package of the bundle, as the engine detects and installs it.
using System;

namespace Burn
{
    [Serializable]
    public class BurnPackage
    {
        public BurnPackage(string id, Version bundledVersion, Version installedVersion)
        {
            Id = id;
            BundledVersion = bundledVersion;
            InstalledVersion = installedVersion;
            ProductCode = Guid.NewGuid().ToString("B").ToUpperInvariant();
        }

        public string Id { get; private set; }
        public string ProductCode { get; private set; }
        public Version BundledVersion { get; private set; }

        /// <summary>The version on this machine, or null when it is not installed.</summary>
        public Version InstalledVersion { get; set; }
    }
}

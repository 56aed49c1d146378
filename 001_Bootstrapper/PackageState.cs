using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bootstrapper
{
    /// <summary>
    /// One of these per package, I.e., PkgBlend, PkgLink, PkgCommunicationManager, etc.
    /// See PackageStateSet for details of the app-startup behavior
    /// </summary>
    public class PackageState
    {
        public string PackageId { get; set; } // the package ID according to the Bootstrapper engine detection

        // A package can have multiple Guids registered with Windows, one per platform.
        public List<Guid> Guids { get; set;} // the means by which we detect the uninstall

        // The following are valid once an app using them receives the DetectComplete message
        public Version InstalledVersion { get; set; } // the installed version, if any, after OnDetect
        public OperationType Operation { get; set; } // the type of operation the user should expect if they proceed

        /// <summary>
        /// ToList copies the array, so later changes to guids don't reach Guids, and a null guids
        /// throws. Operation stays Unknown until detection sets it.
        /// </summary>
        public PackageState(string packageId, Guid[] guids)
        {
            PackageId = packageId;
            Guids = guids.ToList(); 
            Operation = OperationType.Unknown;
        }

        /// <summary>
        /// Shorthand for a package registered under a single Guid.
        /// </summary>
        public PackageState(string packageId, Guid guid)
            : this(packageId, new Guid[]{guid})
        {
        }

        public enum OperationType 
        {
            Unknown,
            Installed,
            NotInstalled,
            OutOfDate
        }
    }
}

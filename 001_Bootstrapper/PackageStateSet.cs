/*
 * Tracks what detect finds for four bundle packages and reports it through one callback.
 * AttachToEngine subscribes three engine events. PerformDetect resets every state, stores the
 * callback and starts detect. The related-package and package-complete handlers then fill each
 * PackageState, and the detect-complete handler runs the stored callback once. Callers read the
 * filled states through InstallerOutOfDate, HandleLockStepVersion and the four package properties.
 */
using System;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bootstrapper
{
    /// <summary>
    /// The bundle's packages and what detect found of each. Attach it to the engine, then PerformDetect:
    /// the callback runs when detect completes, with every PackageState filled.
    /// </summary>
    public class PackageStateSet
    {
        /// <summary>
        /// The engine whose events are subscribed, or null while detached. PerformDetect
        /// dereferences it without a check, so AttachToEngine must come first.
        /// </summary>
        private BootstrapperApplication m_bootstrapper;
        /// <summary>
        /// Set by PerformDetect and cleared before it is invoked, so each detect runs its callback
        /// at most once.
        /// </summary>
        private Action m_onDetectComplete;

        public PackageStateSet()
        {
            PkgBlend = new PackageState("PKG_BLEND", new Guid("6A4C1B8E-3F7D-4B2A-9C5E-1D0F8A7B6C51"));
            PkgLink = new PackageState("PKG_LINK", new Guid("0E5D2C7A-8B4F-4A19-B6D3-7C2E9F1A4B62"));
            PkgDrivers = new PackageState("PKG_DRIVERS", new[] { new Guid("9B1E4D6C-2A7F-4C83-A5D0-3E8B7C6F1A73"), new Guid("4F8A2B1D-6C3E-4D95-B7A1-0C9E8D2F5B84") });
            PkgCommunicationManager = new PackageState("PKG_COMM", new Guid("C3D7E1A9-5B2F-4E64-8A1C-6F0B9D3E7C95"));
        }

        public PackageState PkgBlend { get; private set; }
        public PackageState PkgLink { get; private set; }
        public PackageState PkgDrivers { get; private set; }
        public PackageState PkgCommunicationManager { get; private set; }

        /// <summary>
        /// Builds a new array on each read. The order Blend, Link, Drivers, communication manager
        /// is also the order in which Find searches.
        /// </summary>
        private PackageState[] All
        {
            get { return new[] { PkgBlend, PkgLink, PkgDrivers, PkgCommunicationManager }; }
        }

        /// <summary>
        /// True when an installed package is newer than this installer.
        /// </summary>
        public bool InstallerOutOfDate
        {
            // A package with no version found is skipped. One related package found at a version
            // above BuildParams.Version makes this true, whatever its Operation is.
            get { return All.Any(p => p.InstalledVersion != null && p.InstalledVersion > BuildParams.Version); }
        }

        public void AttachToEngine(BootstrapperApplication ba)
        {
            // Unsubscribes from any earlier engine first. Attaching twice, even to the same
            // engine, therefore leaves one subscription per event.
            DetachFromEngine();
            m_bootstrapper = ba;
            ba.DetectRelatedMsiPackage += OnDetectRelatedMsiPackage;
            ba.DetectPackageComplete += OnDetectPackageComplete;
            ba.DetectComplete += OnDetectComplete;
        }

        public void DetachFromEngine()
        {
            if (m_bootstrapper != null)
            {
                m_bootstrapper.DetectRelatedMsiPackage -= OnDetectRelatedMsiPackage;
                m_bootstrapper.DetectPackageComplete -= OnDetectPackageComplete;
                m_bootstrapper.DetectComplete -= OnDetectComplete;
                m_bootstrapper = null;
            }
        }

        public void PerformDetect(Action onDetectComplete)
        {
            m_onDetectComplete = onDetectComplete;
            // Every state is cleared first because the handlers only write the packages the engine
            // reports. Without this, results of an earlier detect would survive into this one.
            foreach (PackageState package in All)
            {
                package.Operation = PackageState.OperationType.Unknown;
                package.InstalledVersion = null;
            }
            m_bootstrapper.Engine.Detect();
        }

        /// <summary>
        /// Link and Blend are released in lock step: installing one updates the other where it is installed,
        /// and Blend replaces an old Link with the new one.
        /// </summary>
        public void HandleLockStepVersion(ref bool installLink, ref bool installBlend, bool oldLinkInstalled)
        {
            // Trace: Blend is checked and Link is unchecked but installed, so the first test turns
            // Link on. Link checked alone, with Blend installed or out of date, turns Blend on.
            // After the two tests, running either one again changes nothing.
            if (installBlend && (IsInstalled(PkgLink) || oldLinkInstalled))
            {
                installLink = true;
            }
            if (installLink && IsInstalled(PkgBlend))
            {
                installBlend = true;
            }
        }

        /// <summary>
        /// A package that is out of date counts as installed here.
        /// </summary>
        private static bool IsInstalled(PackageState package)
        {
            return package.Operation == PackageState.OperationType.Installed || package.Operation == PackageState.OperationType.OutOfDate;
        }

        /// <summary>
        /// Matches the exact id, or the id with "32" appended, so "PKG_DRIVERS32" maps to
        /// PkgDrivers. An unknown id gives null, and both handlers then ignore the event.
        /// </summary>
        private PackageState Find(string packageId)
        {
            // The 32-bit drivers are the same package as the 64-bit ones.
            return All.FirstOrDefault(p => p.PackageId == packageId || packageId == p.PackageId + "32");
        }

        /// <summary>
        /// A related package means some version is already there. A major upgrade or minor update
        /// of it marks the package out of date; any other relation marks it installed. Its version
        /// is kept for InstallerOutOfDate.
        /// </summary>
        private void OnDetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            PackageState package = Find(e.PackageId);
            if (package == null)
            {
                return;
            }
            package.InstalledVersion = e.Version;
            package.Operation = e.Operation == RelatedOperation.MajorUpgrade || e.Operation == RelatedOperation.MinorUpdate
                ? PackageState.OperationType.OutOfDate
                : PackageState.OperationType.Installed;
        }

        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            PackageState package = Find(e.PackageId);
            if (package == null)
            {
                return;
            }
            // Present overrides an out-of-date mark from the related-package handler. Otherwise
            // only a package with nothing found becomes NotInstalled, so an out-of-date mark
            // survives. Trace: a related minor update with state absent gives OutOfDate; the same
            // with state Present gives Installed.
            if (e.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present)
            {
                package.Operation = PackageState.OperationType.Installed;
            }
            else if (package.Operation == PackageState.OperationType.Unknown)
            {
                package.Operation = PackageState.OperationType.NotInstalled;
            }
        }

        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // Takes and clears the callback before calling it, so a callback that starts another
            // detect keeps its own new callback.
            Action onDetectComplete = m_onDetectComplete;
            m_onDetectComplete = null;
            if (onDetectComplete != null)
            {
                onDetectComplete();
            }
        }
    }
}

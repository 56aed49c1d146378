/*
 * Holds one device's identifier string and its software version, as filled in by the wizard helper
 * below.
 */
using Torrora.Common.Utilities;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    class DeviceInfo
    {
        public string Bbid
        {
            get;
            set;
        }

        public VersionInfo SoftwareVersion
        {
            get;
            set;
        }

    }
}

/*
 * Wraps a peer device, copying its pin, type, friendly name and, when it also implements
 * IPeerDevice2, its OS version into read-only properties at construction. Workstation service
 * calls are forwarded to the wrapped device.
 */
using Interop.PeerManagerLib;
using System;

namespace CalneVio.Services.GalraTro
{
    public class PrincipalPeerDevice
    {
        private IPeerDevice _peerDevice;
        public PrincipalPeerDevice(IPeerDevice device)
        {
            _peerDevice = device;
            Pin = device.pin;
            Type = device.type;
            FriendlyName = device.FriendlyName;
            // If the device does not implement IPeerDevice2, OsVersion stays null.
            IPeerDevice2 device2 = device as IPeerDevice2;
            if (device2 != null)
            {
                OsVersion = device2.OsVersion;
            }
            
            // An empty or null friendly name is replaced by the pin, so the device still has a
            // displayable name.
            if (String.IsNullOrEmpty(FriendlyName))
            {
                FriendlyName = device.pin;
            }
        }

        /// <summary>
        /// Passes straight through to the stored device; no property here changes.
        /// </summary>
        public void EnableWorkStationService(string serviceUid, bool enable)
        {
            _peerDevice.EnableWorkstationService(serviceUid, enable);
        }

        public bool IsWorkStationServiceEnabled(string serviceUid)
        {
            return _peerDevice.IsWorkstationServiceEnabled(serviceUid);
        }
       
        public string OsVersion { get; private set; }
        public string Pin { get; private set; }
        public string Type { get; private set; }
        public string FriendlyName { get; private set; }
        public Nullable<uint> HardwareId { get; private set; }
    }
}

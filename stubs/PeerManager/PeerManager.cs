// Stand-in for the PeerManager COM server's PeerManager object: peer-to-peer links of signed-in accounts,
// their peer devices, the workstation's name and services, the device blacklist; its clients are told of changes.
using System.Collections.Generic;
using System.Linq;

namespace Interop.PeerManagerLib
{
    public class PeerManager : IPeerManager2
    {
        private const string RemoteAccessService = "torrora::remote_access";

        public int Advise(IPeerManagerClient4 client)
        {
            lock (PeerStore.Lock)
            {
                int cookie = PeerStore.NextId++;
                PeerStore.Clients[cookie] = client;
                return cookie;
            }
        }

        public void Unadvise(int cookie)
        {
            lock (PeerStore.Lock) { PeerStore.Clients.Remove(cookie); }
        }

        public string[] EnabledPeerToPeerLinkBBIDs()
        {
            lock (PeerStore.Lock) { return PeerStore.EnabledLinks.Where(h => PeerStore.Principals.ContainsKey(h)).ToArray(); }
        }

        public void EnableBBIDPeerToPeerLink(string bbidEcoidHash, bool enable)
        {
            lock (PeerStore.Lock)
            {
                if (enable)
                {
                    PeerStore.EnabledLinks.Add(bbidEcoidHash);
                }
                else
                {
                    PeerStore.EnabledLinks.Remove(bbidEcoidHash);
                }
            }
            PeerStore.Save();
        }

        public void RefreshPeerDevices(string bbidEcoidHash, out IPeerDevices peerDevices)
        {
            PeerStore.LoadPeerDevices();
            BBIDPrincipalPeerDevices(bbidEcoidHash, out peerDevices);
            PeerStore.Notify(c => c.HandlePeerManagerUpdate(PeerManagerEvent.PeerManagerEvent_PeerDeviceUpdate));
        }

        public void BBIDPrincipalPeerDevices(string bbidEcoidHash, out IPeerDevices peerDevices)
        {
            lock (PeerStore.Lock)
            {
                List<PeerDevice> devices;
                PeerStore.PeerDevicesByPrincipal.TryGetValue(bbidEcoidHash, out devices);
                peerDevices = new PeerDeviceList((devices ?? new List<PeerDevice>()).Where(d => !PeerStore.Blacklist.Contains(d.pin)));
            }
        }

        /// <summary>The peer devices of the accounts whose peer-to-peer link is enabled.</summary>
        public IPeerDevices PeerDevices
        {
            get
            {
                lock (PeerStore.Lock)
                {
                    return new PeerDeviceList(PeerStore.EnabledLinks
                        .Where(h => PeerStore.PeerDevicesByPrincipal.ContainsKey(h))
                        .SelectMany(h => PeerStore.PeerDevicesByPrincipal[h])
                        .Where(d => !PeerStore.Blacklist.Contains(d.pin)));
                }
            }
        }

        public void SetWorkstationFriendlyName(string friendlyName)
        {
            lock (PeerStore.Lock) { PeerStore.WorkstationFriendlyName = friendlyName; }
        }

        public IWorkstationService this[string serviceName]
        {
            get
            {
                lock (PeerStore.Lock)
                {
                    WorkstationService service;
                    if (!PeerStore.Services.TryGetValue(serviceName, out service) && serviceName == RemoteAccessService)
                    {
                        PeerStore.Services[serviceName] = service = new WorkstationService(serviceName);
                    }
                    return service;
                }
            }
        }

        public void BlacklistDevice(string pin, bool blacklist)
        {
            lock (PeerStore.Lock)
            {
                if (blacklist)
                {
                    PeerStore.Blacklist.Add(pin);
                }
                else
                {
                    PeerStore.Blacklist.Remove(pin);
                }
            }
            PeerStore.Save();
        }
    }
}

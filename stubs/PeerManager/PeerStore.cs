// Stand-in for the PeerManager COM server: the state the server keeps, shared by every object of the stand-in
// in this process (the real server is one process that all its clients share).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Interop.PeerManagerLib
{
    public static class PeerStore
    {
        internal static readonly object Lock = new object();
        internal static readonly Dictionary<string, Principal> Principals = new Dictionary<string, Principal>();
        internal static readonly Dictionary<int, LoginSession> Sessions = new Dictionary<int, LoginSession>();
        internal static readonly Dictionary<string, List<PeerDevice>> PeerDevicesByPrincipal = new Dictionary<string, List<PeerDevice>>();
        internal static readonly HashSet<string> EnabledLinks = new HashSet<string>();
        internal static readonly Dictionary<int, IPeerManagerClient4> Clients = new Dictionary<int, IPeerManagerClient4>();
        internal static readonly Dictionary<string, WorkstationService> Services = new Dictionary<string, WorkstationService>();
        internal static readonly HashSet<string> Blacklist = new HashSet<string>();
        internal static readonly HashSet<string> LockedAccounts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal static int NextId = 1;

        /// <summary>The name the computer shows its peers.</summary>
        public static string WorkstationFriendlyName { get; internal set; }

        public static bool IsBlacklisted(string pin)
        {
            lock (Lock) { return Blacklist.Contains(pin); }
        }

        /// <summary>The account server refuses this account's sign-in as locked.</summary>
        public static void LockAccount(string emailAddress)
        {
            lock (Lock) { LockedAccounts.Add(emailAddress); }
        }

        /// <summary>A device that signed in with the account: it becomes one of the account's peers.</summary>
        public static void RegisterPeerDevice(string emailAddress, string pin, string type, string friendlyName, string osVersion)
        {
            lock (Lock)
            {
                string hash = HashOf(emailAddress);
                List<PeerDevice> devices;
                if (!PeerDevicesByPrincipal.TryGetValue(hash, out devices))
                {
                    PeerDevicesByPrincipal[hash] = devices = new List<PeerDevice>();
                }
                devices.RemoveAll(d => d.pin == pin);
                devices.Add(new PeerDevice(pin, type, friendlyName, osVersion));
            }
        }

        /// <summary>The configuration last applied to a workstation service, or null.</summary>
        public static string AppliedConfiguration(string serviceName)
        {
            lock (Lock)
            {
                WorkstationService service;
                return Services.TryGetValue(serviceName, out service) ? service.Configuration : null;
            }
        }

        /// <summary>Forgets everything: principals, sessions, peers, links, services and the blacklist.</summary>
        public static void Reset()
        {
            lock (Lock)
            {
                Principals.Clear();
                Sessions.Clear();
                PeerDevicesByPrincipal.Clear();
                EnabledLinks.Clear();
                Clients.Clear();
                Services.Clear();
                Blacklist.Clear();
                LockedAccounts.Clear();
                WorkstationFriendlyName = null;
            }
        }

        internal static string HashOf(string emailAddress)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(emailAddress.Trim().ToLowerInvariant()));
                return BitConverter.ToString(hash, 0, 16).Replace("-", "");
            }
        }

        internal static void Notify(Action<IPeerManagerClient4> action)
        {
            List<IPeerManagerClient4> clients;
            lock (Lock)
            {
                clients = Clients.Values.ToList();
            }
            foreach (IPeerManagerClient4 client in clients)
            {
                action(client);
            }
        }
    }

    internal class Principal : IBBIDPrincipal
    {
        public Principal(string emailAddress, string firstName, string lastName)
        {
            EmailAddress = emailAddress;
            FirstName = firstName;
            LastName = lastName;
            EcoIDHash = PeerStore.HashOf(emailAddress);
        }

        public string EcoIDHash { get; private set; }
        public string EmailAddress { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
    }

    internal class LoginSession
    {
        public int Token;
        public string State;
        public string ReturnUrl;
        public bool Closed;
    }

    internal class PeerDevice : IPeerDevice2
    {
        private readonly HashSet<string> _enabledServices = new HashSet<string>();

        public PeerDevice(string pin, string type, string friendlyName, string osVersion)
        {
            this.pin = pin;
            this.type = type;
            FriendlyName = friendlyName;
            OsVersion = osVersion;
        }

        public string pin { get; private set; }
        public string type { get; private set; }
        public string FriendlyName { get; private set; }
        public string OsVersion { get; private set; }

        public void EnableWorkstationService(string serviceUid, bool enable)
        {
            lock (PeerStore.Lock)
            {
                if (enable)
                {
                    _enabledServices.Add(serviceUid);
                }
                else
                {
                    _enabledServices.Remove(serviceUid);
                }
            }
        }

        public bool IsWorkstationServiceEnabled(string serviceUid)
        {
            lock (PeerStore.Lock) { return _enabledServices.Contains(serviceUid); }
        }
    }

    internal class PeerDeviceList : IPeerDevices
    {
        private readonly List<PeerDevice> _devices;

        public PeerDeviceList(IEnumerable<PeerDevice> devices)
        {
            _devices = devices.ToList();
        }

        public uint Count
        {
            get { return (uint)_devices.Count; }
        }

        public IPeerDevice Item(uint index)
        {
            return _devices[(int)index];
        }
    }

    internal class PrincipalList : IBBIDPrincipals
    {
        private readonly List<Principal> _principals;

        public PrincipalList(IEnumerable<Principal> principals)
        {
            _principals = principals.ToList();
        }

        public uint Count
        {
            get { return (uint)_principals.Count; }
        }

        public IBBIDPrincipal Item(uint index)
        {
            return _principals[(int)index];
        }
    }

    internal class WorkstationService : IWorkstationService
    {
        public WorkstationService(string serviceName)
        {
            ServiceName = serviceName;
        }

        public string ServiceName { get; private set; }
        public string Configuration { get; private set; }

        public void ApplyConfiguration(string configurationXml)
        {
            System.Xml.Linq.XDocument.Parse(configurationXml);
            lock (PeerStore.Lock) { Configuration = configurationXml; }
        }
    }
}

// Stand-in for the PeerManager COM server: the state the server keeps, shared by every object of the stand-in
// in this process (the real server is one process that all its clients share). It keeps the signed-in principals,
// their peer-to-peer links and the blacklist in PeerManagerStore.xml in the application data folder, so that they
// last across the desktop's restarts. The account server's side, each account's peer devices, is read from
// SimulatedPeerDevices.xml beside SimulatedDevices.xml (none when there is none), with the services each enables:
// <Accounts><Account Email="user@example.com" Locked="false">
//   <PeerDevice PIN="2A3B4C5D" Name="Work phone" Type="Handheld" OsVersion="10.3.2" Services="torrora::remote_access" />
// </Account></Accounts>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using CalneVio.Common.Constants;

namespace Interop.PeerManagerLib
{
    internal static class PeerStore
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
        internal static readonly string StoreFile = Path.Combine(ConstantFolders.ApplicationData.NativePath, "PeerManagerStore.xml");
        internal static readonly string PeerDevicesFile = Path.Combine(ConstantFolders.ApplicationData.NativePath, "SimulatedPeerDevices.xml");

        static PeerStore()
        {
            if (File.Exists(StoreFile))
            {
                XElement store = XDocument.Load(StoreFile).Root;
                foreach (XElement element in store.Elements("Principal"))
                {
                    Principal principal = new Principal((string)element.Attribute("Email"), (string)element.Attribute("FirstName"), (string)element.Attribute("LastName"));
                    Principals[principal.EcoIDHash] = principal;
                    if ((bool?)element.Attribute("Link") == true)
                    {
                        EnabledLinks.Add(principal.EcoIDHash);
                    }
                }
                Blacklist.UnionWith(store.Elements("Blacklisted").Select(e => (string)e.Attribute("PIN")));
            }
            LoadPeerDevices();
        }

        /// <summary>The name the computer shows its peers.</summary>
        internal static string WorkstationFriendlyName;

        /// <summary>Asks the account server for the accounts' peer devices (the devices that signed in with them).</summary>
        internal static void LoadPeerDevices()
        {
            if (!File.Exists(PeerDevicesFile))
            {
                return;
            }
            XElement accounts = XDocument.Load(PeerDevicesFile).Root;
            lock (Lock)
            {
                PeerDevicesByPrincipal.Clear();
                foreach (XElement account in accounts.Elements("Account"))
                {
                    string email = (string)account.Attribute("Email");
                    if ((bool?)account.Attribute("Locked") == true)
                    {
                        LockedAccounts.Add(email);
                    }
                    PeerDevicesByPrincipal[HashOf(email)] = account.Elements("PeerDevice").Select(d => new PeerDevice((string)d.Attribute("PIN"), (string)d.Attribute("Type"),
                        (string)d.Attribute("Name"), (string)d.Attribute("OsVersion"), ((string)d.Attribute("Services") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))).ToList();
                }
            }
        }

        /// <summary>Keeps the principals, their links and the blacklist for the next run.</summary>
        internal static void Save()
        {
            lock (Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
                new XElement("PeerManager",
                    Principals.Values.Select(p => new XElement("Principal", new XAttribute("Email", p.EmailAddress), new XAttribute("FirstName", p.FirstName ?? ""),
                        new XAttribute("LastName", p.LastName ?? ""), new XAttribute("Link", EnabledLinks.Contains(p.EcoIDHash)))),
                    Blacklist.Select(pin => new XElement("Blacklisted", new XAttribute("PIN", pin)))).Save(StoreFile);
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
        private readonly HashSet<string> _enabledServices;

        public PeerDevice(string pin, string type, string friendlyName, string osVersion, IEnumerable<string> enabledServices)
        {
            this.pin = pin;
            this.type = type;
            FriendlyName = friendlyName;
            OsVersion = osVersion;
            _enabledServices = new HashSet<string>(enabledServices);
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

// Stand-in for the PeerManager COM server's interop types (Interop.PeerManagerLib); see stubs/PeerManager in the README.
namespace Interop.PeerManagerLib
{
    public interface IBBIDPrincipal
    {
        string EcoIDHash { get; }
        string EmailAddress { get; }
        string FirstName { get; }
        string LastName { get; }
    }

    public interface IBBIDPrincipals
    {
        uint Count { get; }
        IBBIDPrincipal Item(uint index);
    }

    public interface IPeerDevice
    {
        string pin { get; }
        string type { get; }
        string FriendlyName { get; }
        void EnableWorkstationService(string serviceUid, bool enable);
        bool IsWorkstationServiceEnabled(string serviceUid);
    }

    public interface IPeerDevice2 : IPeerDevice
    {
        string OsVersion { get; }
    }

    public interface IPeerDevices
    {
        uint Count { get; }
        IPeerDevice Item(uint index);
    }

    /// <summary>A service the computer offers to its peer devices.</summary>
    public interface IWorkstationService
    {
        string ServiceName { get; }
        string Configuration { get; }
        void ApplyConfiguration(string configurationXml);
    }

    public interface IPeerManagerClient4
    {
        void HandlePeerManagerUpdate(PeerManagerEvent evt);
        void HandleHwndRequest(out int hwnd);
        void HandleBbidLoginEvent(string bbidEcoidHash);
        void HandleBbidLogoutEvent(string bbidEcoidHash, BbidLogoutReason reason);
        void HandleServiceAvailable(string service, string protocol, short port, byte[] txt_record, IPeerDevice device, int flags);
    }

    public interface IPeerManager
    {
        int Advise(IPeerManagerClient4 client);
        void Unadvise(int cookie);
        string[] EnabledPeerToPeerLinkBBIDs();
        void EnableBBIDPeerToPeerLink(string bbidEcoidHash, bool enable);
        void RefreshPeerDevices(string bbidEcoidHash, out IPeerDevices peerDevices);
        void BBIDPrincipalPeerDevices(string bbidEcoidHash, out IPeerDevices peerDevices);
        IPeerDevices PeerDevices { get; }
        void SetWorkstationFriendlyName(string friendlyName);
        IWorkstationService this[string serviceName] { get; }
    }

    public interface IPeerManager2 : IPeerManager
    {
        void BlacklistDevice(string pin, bool blacklist);
    }

    public interface IBBIDManager3
    {
        IBBIDPrincipals BBIDPrincipals { get; }
        void CreateBBIDLoginSession(string appId, string locale, out string brandingUrl, out string loginUrl, out string loginPostData, out string appIdParam, out int loginToken);
        void CreateOAuthBBIDLoginSession(string appId, string locale, out string brandingUrl, out string loginUrl, out string loginHeader, out string loginPostData, out string appIdParam, out int loginToken);
        void CancelBBIDLoginSession(int loginToken);
        IBBIDPrincipal VerifyBBIDLoginSessionResponse(int loginToken, string response);
        void LogoutPrincipal(string bbidEcoidHash);
        IBBIDPrincipal GetPrincipal(string bbidEcoidHash);
    }
}

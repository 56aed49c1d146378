// Stand-in for the PeerManager COM server's interop types (Interop.PeerManagerLib); see stubs/PeerManager in the README.
namespace Interop.PeerManagerLib
{
    public enum PeerManagerEvent
    {
        PeerManagerEvent_PeerDeviceUpdate,
        PeerManagerEvent_PrincipalUpdate,
        PeerManagerEvent_PrincipalLogout,
        PeerManagerEvent_PrincipalLogout_Timeout,
        PeerManagerEvent_PrincipalLogout_PeerRegistrationDenied,
        PeerManagerEvent_PrincipalLogout_PeerDeviceCountExceeded
    }

    public enum BbidLogoutReason
    {
        BbidLogout_Reason_Unknown,
        BbidLogout_Reason_UserRequested,
        BbidLogout_Reason_Timeout,
        BbidLogout_Reason_PeerRegistrationDenied,
        BbidLogout_Reason_PeerDeviceCountExceeded
    }
}

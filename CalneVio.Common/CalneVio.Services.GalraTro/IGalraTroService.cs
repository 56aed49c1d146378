using System;

namespace CalneVio.Services.GalraTro
{
    /// <summary>
    /// The account service: sign-in sessions, the signed-in account (principal), sign-out, and the
    /// account's peer devices.
    /// </summary>
    public interface IGalraTroService
    {
        IGalraTroPrincipal CurrentPrincipal { get; }
        BBIDLogoutReason LastLogoutReason { get; }

        event EventHandler OnCurrentPrincipalChanged;
        event EventHandler OnPrincipalPeerDevicesChanged;

        IGalraTroLoginSession CreateLoginSession();
        void CancelLoginSession(IGalraTroLoginSession session);
        IGalraTroPrincipal VerifyLoginSession(IGalraTroLoginSession session, string response);
        void LogoutCurrentPrincipal();

        /// <summary>True when the device (its PIN, hexadecimal) is a peer of the signed-in account.</summary>
        bool IsPeerDevice(string devicePin);

        /// <summary>Asks the server for the peer devices; the callback says whether it could.</summary>
        bool RequestPeerDeviceUpdate(Action<bool> onComplete);
    }
}

// Stand-in for the PeerManager COM server's BBID account manager: sign-in sessions, principals, sign-out.
// A session's login page (a local HTML file) sends the browser to the session's return URL with the
// session's own state; only that state signs in, once.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Web;

namespace Interop.PeerManagerLib
{
    public class BBIDManager : IBBIDManager3
    {
        public const int AccountLocked = unchecked((int)0x88440500);
        private const string ReturnUrlBase = "bblink-win://login/";

        public IBBIDPrincipals BBIDPrincipals
        {
            get { lock (PeerStore.Lock) { return new PrincipalList(PeerStore.Principals.Values); } }
        }

        public void CreateBBIDLoginSession(string appId, string locale, out string brandingUrl, out string loginUrl, out string loginPostData, out string appIdParam, out int loginToken)
        {
            string header;
            CreateOAuthBBIDLoginSession(appId, locale, out brandingUrl, out loginUrl, out header, out loginPostData, out appIdParam, out loginToken);
        }

        public void CreateOAuthBBIDLoginSession(string appId, string locale, out string brandingUrl, out string loginUrl, out string loginHeader, out string loginPostData, out string appIdParam, out int loginToken)
        {
            byte[] random = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(random);
            }
            LoginSession session = new LoginSession { State = BitConverter.ToString(random).Replace("-", "") };
            lock (PeerStore.Lock)
            {
                session.Token = PeerStore.NextId++;
                PeerStore.Sessions[session.Token] = session;
            }
            session.ReturnUrl = ReturnUrlBase + session.Token;
            string page = Path.Combine(Path.GetTempPath(), "bbid-login-" + session.Token + ".html");
            File.WriteAllText(page, "<html><body><form onsubmit=\"location.href='" + session.ReturnUrl + "?state=" + session.State
                + "&email='+encodeURIComponent(document.getElementById('email').value);return false;\">"
                + "<p>" + HttpUtility.HtmlEncode(appId) + " (" + HttpUtility.HtmlEncode(locale) + ")</p>"
                + "<input id=\"email\" type=\"email\"/><input type=\"password\"/><input type=\"submit\" value=\"Sign in\"/></form></body></html>");
            brandingUrl = session.ReturnUrl;
            loginUrl = new Uri(page).AbsoluteUri;
            loginHeader = "Content-Type: application/x-www-form-urlencoded\r\n";
            loginPostData = "appid=" + Uri.EscapeDataString(appId) + "&locale=" + Uri.EscapeDataString(locale ?? "");
            appIdParam = appId;
            loginToken = session.Token;
        }

        public void CancelBBIDLoginSession(int loginToken)
        {
            lock (PeerStore.Lock)
            {
                LoginSession session;
                if (PeerStore.Sessions.TryGetValue(loginToken, out session))
                {
                    session.Closed = true;
                }
            }
        }

        /// <summary>
        /// The response is the return URL the login page sent the browser to (or its query): it must carry
        /// the session's state and the account's email address.
        /// </summary>
        public IBBIDPrincipal VerifyBBIDLoginSessionResponse(int loginToken, string response)
        {
            string query = response ?? "";
            int mark = query.IndexOf('?');
            var values = HttpUtility.ParseQueryString(mark >= 0 ? query.Substring(mark + 1) : query);
            string email = values["email"];
            Principal principal;
            lock (PeerStore.Lock)
            {
                LoginSession session;
                if (!PeerStore.Sessions.TryGetValue(loginToken, out session) || session.Closed || values["state"] != session.State || string.IsNullOrWhiteSpace(email))
                {
                    return null;
                }
                session.Closed = true;
                if (PeerStore.LockedAccounts.Contains(email))
                {
                    throw new COMException("The account is locked", AccountLocked);
                }
                string name = email.Split('@')[0];
                principal = new Principal(email, name, "");
                PeerStore.Principals[principal.EcoIDHash] = principal;
            }
            PeerStore.Save();
            PeerStore.Notify(c => c.HandleBbidLoginEvent(principal.EcoIDHash));
            return principal;
        }

        public void LogoutPrincipal(string bbidEcoidHash)
        {
            bool removed;
            lock (PeerStore.Lock)
            {
                removed = PeerStore.Principals.Remove(bbidEcoidHash);
                PeerStore.EnabledLinks.Remove(bbidEcoidHash);
            }
            PeerStore.Save();
            if (removed)
            {
                PeerStore.Notify(c => c.HandleBbidLogoutEvent(bbidEcoidHash, BbidLogoutReason.BbidLogout_Reason_UserRequested));
            }
        }

        public IBBIDPrincipal GetPrincipal(string bbidEcoidHash)
        {
            lock (PeerStore.Lock)
            {
                Principal principal;
                return PeerStore.Principals.TryGetValue(bbidEcoidHash, out principal) ? principal : null;
            }
        }
    }
}

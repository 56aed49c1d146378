using System;
using System.IO;
using System.Text.RegularExpressions;
using CalneVio.Common.Constants;
using Interop.PeerManagerLib;
using Xunit;

namespace CalneVio.Shell.Tests
{
    public class AccountTests
    {
        // Signs in through a login session as the login page's browser does, and enables the account's peer-to-peer link as the program does then.
        private static IBBIDPrincipal SignIn(string email)
        {
            var accounts = new BBIDManager();
            string branding, loginUrl, header, postData, appId;
            int token;
            accounts.CreateOAuthBBIDLoginSession("JaltaDex", "en-US", out branding, out loginUrl, out header, out postData, out appId, out token);
            Match page = Regex.Match(File.ReadAllText(new Uri(loginUrl).LocalPath), "location.href='([^']*)'");
            IBBIDPrincipal principal = accounts.VerifyBBIDLoginSessionResponse(token, page.Groups[1].Value + Uri.EscapeDataString(email));
            new PeerManager().EnableBBIDPeerToPeerLink(principal.EcoIDHash, true);
            return principal;
        }

        // Each run of the desktop program meets the account server in a fresh process: here, a fresh application domain.
        private static void InAnotherRun(CrossAppDomainDelegate run)
        {
            AppDomain domain = AppDomain.CreateDomain("run-" + Guid.NewGuid().ToString("N"), null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(run);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void SignInAsAlice()
        {
            SignIn("alice@example.com");
        }

        private static void FindAliceSignedIn()
        {
            var accounts = new BBIDManager();
            string[] linked = new PeerManager().EnabledPeerToPeerLinkBBIDs();
            Assert.Single(linked);
            Assert.Equal("alice@example.com", accounts.GetPrincipal(linked[0]).EmailAddress);
            accounts.LogoutPrincipal(linked[0]);
        }

        [Fact]
        public void TheSignInLastsAcrossTheDesktopsRuns()
        {
            InAnotherRun(SignInAsAlice);
            InAnotherRun(FindAliceSignedIn);
            InAnotherRun(() => Assert.Empty(new PeerManager().EnabledPeerToPeerLinkBBIDs()));
        }

        [Fact]
        public void TheAccountsPeerDevicesComeFromTheSettingsFile()
        {
            string file = Path.Combine(ConstantFolders.ApplicationData.NativePath, "SimulatedPeerDevices.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<Accounts><Account Email=\"bob@example.com\"><PeerDevice PIN=\"2A3B4C5D\" Name=\"Work phone\" Type=\"Handheld\" OsVersion=\"10.3.2\" "
                + "Services=\"" + PeerManager.RemoteAccessService + "\" /></Account></Accounts>");
            var peers = new PeerManager();
            IBBIDPrincipal bob = SignIn("bob@example.com");

            IPeerDevices devices;
            peers.RefreshPeerDevices(bob.EcoIDHash, out devices);
            Assert.Equal(1u, devices.Count);
            IPeerDevice phone = devices.Item(0);
            Assert.Equal("2A3B4C5D", phone.pin);
            Assert.Equal("Work phone", phone.FriendlyName);
            Assert.Equal("10.3.2", ((IPeerDevice2)phone).OsVersion);
            Assert.True(phone.IsWorkstationServiceEnabled(PeerManager.RemoteAccessService));
            new BBIDManager().LogoutPrincipal(bob.EcoIDHash);
        }
    }
}

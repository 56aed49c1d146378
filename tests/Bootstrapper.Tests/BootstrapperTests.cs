/*
 * Drives the installer's bootstrapper parts against a BurnEngine given a fixed package list.
 * Detect builds the engine and creates the application through the factory. It then attaches a
 * PackageStateSet and waits for detection to finish. The tests then check each package's state and
 * the lock-step rule between PKG_LINK and PKG_BLEND. They also check the English fallback of the
 * string tables, and the install report posted over HTTP and written to a temp log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web.Script.Serialization;
using Burn;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using Xunit;

namespace Bootstrapper.Tests
{
    public class BootstrapperTests
    {
        /// <summary>
        /// The states are attached before PerformDetect so they receive the engine's detect
        /// callbacks, and detached afterwards. Detection has 10 seconds to call back.
        /// </summary>
        private static PackageStateSet Detect(params BurnPackage[] packages)
        {
            BurnEngine engine = new BurnEngine(packages);
            Command command = BurnEngine.CreateCommand(LaunchAction.Install, Display.Full, "");
            BootstrapperApplication ba = (BootstrapperApplication)new BootstrapperApplicationFactory().Create(engine, ref command);
            engine.Application = ba;
            PackageStateSet states = new PackageStateSet();
            states.AttachToEngine(ba);
            ManualResetEventSlim detected = new ManualResetEventSlim();
            states.PerformDetect(detected.Set);
            Assert.True(detected.Wait(10000));
            states.DetachFromEngine();
            return states;
        }

        private static BurnPackage Package(string id, string installed)
        {
            // Each package offers BuildParams.Version; a null installed version means the package
            // is not installed.
            return new BurnPackage(id, BuildParams.Version, installed == null ? null : new Version(installed));
        }

        [Fact]
        public void DetectFillsEachPackageState()
        {
            PackageStateSet states = Detect(Package("PKG_LINK", "1.1.0.0"), Package("PKG_BLEND", BuildParams.Version.ToString()),
                Package("PKG_DRIVERS32", null), Package("PKG_COMM", null));

            Assert.Equal(PackageState.OperationType.OutOfDate, states.PkgLink.Operation);
            Assert.Equal(new Version(1, 1, 0, 0), states.PkgLink.InstalledVersion);
            Assert.Equal(PackageState.OperationType.Installed, states.PkgBlend.Operation);
            Assert.Equal(PackageState.OperationType.NotInstalled, states.PkgDrivers.Operation);
            Assert.Equal(PackageState.OperationType.NotInstalled, states.PkgCommunicationManager.Operation);
            Assert.False(states.InstallerOutOfDate);
        }

        [Fact]
        public void ANewerInstalledPackageMakesTheInstallerOutOfDate()
        {
            PackageStateSet states = Detect(Package("PKG_LINK", null), Package("PKG_BLEND", "9.0.0.0"));

            Assert.True(states.InstallerOutOfDate);
            Assert.Equal(PackageState.OperationType.Installed, states.PkgBlend.Operation);
        }

        [Fact]
        public void LinkAndBlendAreInstalledInLockStep()
        {
            PackageStateSet linkInstalled = Detect(Package("PKG_LINK", "1.1.0.0"), Package("PKG_BLEND", null));
            bool installLink = false, installBlend = true;
            // With only link installed, a request for blend alone must turn link on as well.
            linkInstalled.HandleLockStepVersion(ref installLink, ref installBlend, false);
            Assert.True(installLink);

            PackageStateSet blendInstalled = Detect(Package("PKG_LINK", null), Package("PKG_BLEND", BuildParams.Version.ToString()));
            installLink = true;
            installBlend = false;
            // The reverse case: with blend installed, a request for link alone turns blend on.
            blendInstalled.HandleLockStepVersion(ref installLink, ref installBlend, false);
            Assert.True(installBlend);

            PackageStateSet nothing = Detect(Package("PKG_LINK", null), Package("PKG_BLEND", null));
            installLink = true;
            installBlend = false;
            // With nothing installed and false as the last argument, a link request leaves blend
            // off.
            nothing.HandleLockStepVersion(ref installLink, ref installBlend, false);
            Assert.False(installBlend);
            installLink = false;
            installBlend = true;
            // With true as the last argument, a blend request turns link on.
            nothing.HandleLockStepVersion(ref installLink, ref installBlend, true);
            Assert.True(installLink);
        }

        [Fact]
        public void StringsAreEnglishWhereALanguageLacksThem()
        {
            try
            {
                // The string tables are static, so every test in the process sees what is loaded
                // here.
                Strings.LoadStringsForLCID(1033);
                Assert.Equal("OK", Strings.Button_OK);
                Assert.Equal("Français", Strings.Language_1036);

                // A table holding only Button_OK replaces that entry; the others keep their
                // English text.
                Strings.LoadStrings("<root><data name=\"Button_OK\"><value>D'accord</value></data></root>");
                Assert.Equal("D'accord", Strings.Button_OK);
                Assert.Equal("Cancel", Strings.Button_Cancel);

                Strings.LoadStringsForLCID(1031);
                Assert.Equal(Strings.Error_Copying, Strings.Error_InsufficientPrivileges);
                // An unknown LCID such as 9999 gets the English data.
                Assert.Equal(Strings.GetLanguageDataForLCID(1033), Strings.GetLanguageDataForLCID(9999));
            }
            finally
            {
                // Restores English so later tests see the default strings.
                Strings.LoadStrings(Strings.GetLanguageDataForLCID(1033));
            }
        }

        [Fact]
        public void TheInstallReportIsPostedAndLogged()
        {
            PackageStateSet states = Detect(Package("PKG_LINK", "1.1.0.0"), Package("PKG_BLEND", null));
            HttpListener server = new HttpListener();
            // Binding port 0 finds a free loopback port for the report listener; it is released
            // before HttpListener binds it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/report/";
            free.Stop();
            server.Prefixes.Add(address);
            server.Start();
            // DesktopReporter takes the report address from this HKLM value; finally removes it
            // again.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\ZalroLia"))
            {
                key.SetValue("ReportURL", address);
            }
            try
            {
                var codes = new Dictionary<string, Result> { { "PKG_LINK", Result.Ok } };
                // The listener was started earlier, so a request sent before GetContext is queued
                // for it.
                new DesktopReporter(false, codes, states).DoDesktopReporting();

                HttpListenerContext context = server.GetContext();
                string report = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.Close();

                // The report is JSON that the server can parse.
                Dictionary<string, string> fields = new JavaScriptSerializer().Deserialize<Dictionary<string, Dictionary<string, string>>>(report)["BlendInstallerReport"];
                Assert.Equal("update", fields["LinkInstallerAction"]);
                Assert.Equal("1.1.0.0", fields["LinkInstallerPreviousVersion"]);
                Assert.Equal("Ok", fields["LinkInstallerRetCode"]);
                // Blend had no installed version, so it is a new install.
                Assert.Equal("newInstall", fields["BlendInstallerAction"]);
                // Any matching log in the temp folder counts, including logs from earlier runs.
                Assert.Contains(Directory.GetFiles(Path.GetTempPath(), "galbenixreporting_*.log"), f => File.ReadAllText(f).Contains("LinkInstallerAction"));
            }
            finally
            {
                server.Stop();
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\ZalroLia"))
                {
                    key.DeleteValue("ReportURL");
                }
            }
        }
    }
}

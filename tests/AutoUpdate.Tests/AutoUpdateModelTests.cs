/*
 * Runs the update model end to end against a local UpdateServer. Each test's constructor writes
 * the installed version and update XML URL into the machine registry. A test then builds an
 * AutoUpdateModel, checks for updates, downloads and installs, and asserts on the events the model
 * raises. Check and Download turn those asynchronous events into blocking calls with a
 * ManualResetEventSlim bounded by Timeout, so a missing event fails the test instead of hanging
 * it. Other tests drive the hand-off files between the updater and the desktop program through
 * UpdateTempFiles.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using CalneVio.AutoUpdate;
using CalneVio.AutoUpdate.Common;
using CalneVio.AutoUpdate.Model;
using Torrora.Common.Filesystem;
using Xunit;

namespace AutoUpdate.Tests
{
    /// <summary>
    /// xUnit creates one UpdateServer for all tests of this class and passes it to every instance,
    /// so files a test adds to its map stay there for the tests that run after it.
    /// </summary>
    public class AutoUpdateModelTests : IClassFixture<UpdateServer>
    {
        /// <summary>
        /// The model reads this path under HKLM for the installed version and update URL. A skipped
        /// update is recorded in a subkey of the same path under HKCU, which is why the skip test
        /// deletes it there.
        /// </summary>
        private const string Key = "Software\\Example Vendor\\Example Suite\\DesktopAutoUpdate";
        /// <summary>
        /// Bounds every wait; if the awaited event never fires, Wait returns false and the
        /// surrounding Assert.True fails.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly UpdateServer _server;

        public AutoUpdateModelTests(UpdateServer server)
        {
            _server = server;
            // xUnit builds a new instance for each test, so this runs before every test.
            Logger.Initialize(new FilePath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JaltaDexAutoUpdate.exe.config")));
            // Fixes the thread culture to LCID 1033, so the check below the French-only update
            // sees the same language on every machine.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(1033);
            Installed("1.2.2.97", server.Address + "/update.xml");
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it, so writing under LocalMachine needs a process
        /// with write rights there.
        /// </summary>
        private static void Installed(string version, string updateXmlUrl)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
            {
                key.SetValue("Version", version);
                key.SetValue("UpdateXMLURL", updateXmlUrl);
            }
        }

        // Checks for updates (or starts as given) and returns the event the check ended with.
        private static string Check(AutoUpdateModel model, Action start = null)
        {
            // The handlers are attached before the check starts, so an event raised synchronously
            // inside the start call is not missed. Whichever of the three events fires first sets
            // result.
            string result = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            model.UpdateAvailable += info => { result = "available " + info.Version + (info.Skipped ? " skipped" : ""); done.Set(); };
            model.UpdateNotAvailable += (s, e) => { result = "none"; done.Set(); };
            model.ErrorGettingUpdate += (s, e) => { result = "error"; done.Set(); };
            (start ?? model.CheckForUpdates)();
            // The start call defaults to CheckForUpdates; a caller may pass
            // ContinuePendingInstall, which ends in the same events. The handlers stay attached
            // after return, so on a reused model a later event also runs them again. They only
            // write their own locals.
            Assert.True(done.Wait(Timeout));
            return result;
        }

        private static void Download(AutoUpdateModel model)
        {
            ManualResetEventSlim done = new ManualResetEventSlim();
            // Starts as true, so the test passes only when DownloadComplete arrives and reports no
            // error.
            bool failed = true;
            model.DownloadComplete += args => { failed = args.ErrorOccurred; done.Set(); };
            // The download's events reach the model in order, as on the updater's UI thread.
            SynchronizationContext.SetSynchronizationContext(new OrderedContext());
            try
            {
                // The context is set before the call, so a context the model captures when the
                // download starts posts to OrderedContext.
                model.DownloadUpdate();
            }
            finally
            {
                // Cleared in finally so later code on this test thread does not post to this
                // context.
                SynchronizationContext.SetSynchronizationContext(null);
            }
            Assert.True(done.Wait(Timeout));
            Assert.False(failed);
        }

        /// <summary>
        /// Runs posted callbacks one at a time, in the order they were posted, on its own thread.
        /// Send is not overridden, so the base class runs a Send directly on the caller.
        /// </summary>
        private sealed class OrderedContext : SynchronizationContext
        {
            private readonly System.Collections.Concurrent.BlockingCollection<Action> _queue = new System.Collections.Concurrent.BlockingCollection<Action>();

            public OrderedContext()
            {
                new Thread(() =>
                {
                    // The worker makes itself its thread's current context, so code in a callback
                    // that captures the current context posts back to the same queue.
                    SetSynchronizationContext(this);
                    // GetConsumingEnumerable blocks while the queue is empty. Adding is never
                    // completed, so the thread lives until the process ends; IsBackground keeps it
                    // from holding the process open.
                    foreach (Action action in _queue.GetConsumingEnumerable())
                    {
                        action();
                    }
                }) { IsBackground = true }.Start();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Add(() => d(state));
            }
        }

        [Fact]
        public void CheckFindsANewerUpdate()
        {
            Assert.Equal("available 1.3.0.0", Check(new AutoUpdateModel()));
            // A key that holds no version (the progress flag alone created it) checks as the first version,
            // and so does a pending install whose files are not downloaded.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
            {
                // DeleteValue throws if the value is absent; the constructor wrote it just before.
                key.DeleteValue("Version");
            }
            AutoUpdateModel model = new AutoUpdateModel();
            Assert.Equal("available 1.3.0.0", Check(model));
            // This is the download folder for the found update. Removing it means the pending
            // install below has no files on disk.
            string files = UpdateDownload.UpdateFolderPath(model.GetUpdateDownloadInfo());
            if (Directory.Exists(files))
            {
                Directory.Delete(files, true);
            }
            // The test expects ContinuePendingInstall to fall back to a check and report the same
            // update.
            Assert.Equal("available 1.3.0.0", Check(model, () => model.ContinuePendingInstall(UpdateDownloadType.None)));
        }

        [Fact]
        public void CheckFindsNoneWhenTheInstalledVersionIsTheLatest()
        {
            // The installed version equals the served one, so nothing newer exists.
            Installed("1.3.0.0", _server.Address + "/update.xml");
            Assert.Equal("none", Check(new AutoUpdateModel()));
        }

        [Fact]
        public void CheckFailsWhenTheServerRefusesOrHasNoUpdateXml()
        {
            // missing.xml is not in the server's map, so the server answers 404.
            Installed("1.2.2.97", _server.Address + "/missing.xml");
            Assert.Equal("error", Check(new AutoUpdateModel()));
            // Port 1 on loopback is expected to have no listener, so the request fails to connect.
            Installed("1.2.2.97", "http://127.0.0.1:1/update.xml");
            Assert.Equal("error", Check(new AutoUpdateModel()));
        }

        [Fact]
        public void AnUpdateWithNothingToInstallOrInAnotherLanguageIsNotOffered()
        {
            // Version 9.0 is newer, but its only file carries Install='false'. The map is changed
            // while the server thread reads it.
            _server.Files["/noinstall.xml"] = System.Text.Encoding.UTF8.GetBytes("<Updates><Update Version='9.0'><File RemotePath='x' LocalName='readme.txt'>"
                + "<Execute Install='false'/></File></Update></Updates>");
            // Its only language is 1036, while this test class runs under 1033.
            _server.Files["/french.xml"] = System.Text.Encoding.UTF8.GetBytes("<Updates><Update Version='9.0' Languages='1036'><File RemotePath='x' LocalName='a.msi'>"
                + "<Execute Type='MSI'/></File></Update></Updates>");
            Installed("1.2.2.97", _server.Address + "/noinstall.xml");
            Assert.Equal("none", Check(new AutoUpdateModel()));
            Installed("1.2.2.97", _server.Address + "/french.xml");
            Assert.Equal("none", Check(new AutoUpdateModel()));
        }

        [Fact]
        public void HandsTheUpdateToTheDesktopProgramAndTakesItsCheckRequest()
        {
            AutoUpdateModel model = new AutoUpdateModel();
            Check(model);
            // Clears hand-off files left by earlier tests before the watchers start; otherwise
            // UpdateAvailable could already be true.
            UpdateTempFiles.CleanWatchFiles();
            // These are the two sides of the hand-off: the desktop program, and the updater with
            // no upgrade process.
            UpdateTempFiles desktop = new UpdateTempFiles(UpdateProcess.BBLink);
            UpdateTempFiles updater = new UpdateTempFiles(UpdateProcess.UPGRADE_PROCESS_NONE);
            ManualResetEventSlim handedOver = new ManualResetEventSlim(), checkRequested = new ManualResetEventSlim();
            desktop.UpdateCheckAction = handedOver.Set;
            updater.UpdateCheckAction = checkRequested.Set;
            desktop.FileWatch();
            updater.FileWatch();

            Assert.False(desktop.UpdateAvailable());
            // Writing the update info is expected to wake the desktop watcher, which calls
            // handedOver.Set.
            Assert.True(UpdateTempFiles.SetUpdateInfo(model.GetUpdateDownloadInfo()));
            Assert.True(handedOver.Wait(Timeout));
            Assert.True(desktop.UpdateAvailable());
            UpdateDwonloadInfo info = UpdateTempFiles.GetUpdateInfo();
            Assert.Equal("1.3.0.0", info.Version);
            // The RTF description and the two file names come from Data/Update.xml. The files are
            // listed in the XML's order.
            Assert.Equal(@"{\rtf1 What's new in 1.3}", info.Description);
            Assert.Equal(new[] { "setup.msi", "fix.msp" }, info.FileInfoList.Select(f => f.LocalName));

            // This is the desktop program's request for a check, which the updater's watcher is
            // expected to pick up.
            UpdateTempFiles.BBLinkCheckUpdate();
            Assert.True(checkRequested.Wait(Timeout));
        }

        [Fact]
        public void OnlyACheckTheDesktopProgramAskedToSeeIsAnswered()
        {
            UpdateTempFiles.CleanWatchFiles();
            UpdateTempFiles updater = new UpdateTempFiles(UpdateProcess.UPGRADE_PROCESS_NONE);
            var answered = new System.Collections.Concurrent.BlockingCollection<bool>();
            // As the updater's start: a request cleans the hand-off files, then the check takes it.
            updater.UpdateCheckAction = () => { UpdateTempFiles.CleanWatchFiles(); answered.Add(UpdateTempFiles.TakeCheckRequest()); };
            updater.FileWatch();
            // Each answer records whether the request asked for the result to be shown.
            bool shown;

            // The updater's own checks (at its start, daily) are asked by nobody.
            Assert.False(UpdateTempFiles.TakeCheckRequest());
            // The desktop program's start asks silently.
            UpdateTempFiles.BBLinkCheckUpdate(UpdateTempFiles.NoProgressParameter);
            Assert.True(answered.TryTake(out shown, Timeout));
            Assert.False(shown);
            // Check for updates in its settings asks to see the result.
            UpdateTempFiles.BBLinkCheckUpdate(null);
            // This loop serves the request made with null, which asks to show the result. The
            // callback may run more than once for one request, so answers are taken until one says
            // shown; if none arrives within Timeout, the test fails.
            do
            {
                Assert.True(answered.TryTake(out shown, Timeout));
            }
            while (!shown);
        }

        [Fact]
        public void DownloadsTheFilesWithProgress()
        {
            AutoUpdateModel model = new AutoUpdateModel();
            Check(model);
            int lastPercentage = 0;
            long total = 0;
            // Keeps the highest percentage seen and the last total.
            model.DownloadProgressChanged += progress => { lastPercentage = Math.Max(lastPercentage, progress.Percentage); total = progress.BytesTotal; };

            Download(model);

            UpdateDwonloadInfo info = model.GetUpdateDownloadInfo();
            // With the packages from UpdateServer, the expected total is 300000 + 120000 = 420000
            // bytes.
            Assert.Equal(_server.Files["/files/setup.msi"].Length + _server.Files["/files/fix.msp"].Length, total);
            Assert.Equal(100, lastPercentage);
            foreach (UpdateFileInfo file in info.FileInfoList)
            {
                // The folder path is joined to LocalName with no separator, so UpdateFolderPath
                // already ends in one. Each saved file must match the served bytes exactly.
                Assert.Equal(_server.Files["/files/" + file.LocalName], File.ReadAllBytes(UpdateDownload.UpdateFolderPath(info) + file.LocalName));
            }
        }

        [Fact]
        public void InstallsTheMsiThenThePatchWithProgress()
        {
            AutoUpdateModel model = new AutoUpdateModel();
            Check(model);
            Download(model);
            int progress = 0;
            bool? failed = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // Keeps the highest progress seen, which must reach 100 once setup.msi and fix.msp are
            // both installed.
            model.InstallProgressChanged += p => progress = Math.Max(progress, p.Progress);
            model.InstallComplete += args => { failed = args.ErrorOccurred; done.Set(); };

            model.InstallUpdate();

            Assert.True(done.Wait(Timeout));
            Assert.False(failed);
            Assert.Equal(100, progress);
        }

        [Fact]
        public void APausedInstallWaitsIdleAndCancelEndsIt()
        {
            AutoUpdateModel model = new AutoUpdateModel();
            Check(model);
            Download(model);
            bool? failed = null;
            ManualResetEventSlim paused = new ManualResetEventSlim(), done = new ManualResetEventSlim();
            // Pauses the installer on the first progress event only; paused guards against pausing
            // again.
            model.InstallProgressChanged += p => { if (!paused.IsSet) { model.PauseInstaller(); paused.Set(); } };
            model.InstallComplete += args => { failed = args.ErrorOccurred; done.Set(); };

            // Runs on its own thread, since InstallUpdate may block while paused and the test must
            // go on to cancel.
            new Thread(model.InstallUpdate) { IsBackground = true }.Start();
            Assert.True(paused.Wait(Timeout));
            TimeSpan cpu = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime;
            Thread.Sleep(1000);
            // Over a one-second sleep, the process may gain less than 500 ms of CPU time. That
            // shows the paused install waits rather than spins. The figure covers all threads of
            // the process.
            Assert.True(System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime - cpu < TimeSpan.FromMilliseconds(500));
            // An MSI install started no process for the cancel to end.
            model.CancelInstall();

            // Cancelling is expected to end the install with an error.
            Assert.True(done.Wait(Timeout));
            Assert.True(failed);
        }

        [Fact]
        public void AnInstallWhileAnotherRunsReportsTheInstallerBusy()
        {
            AutoUpdateModel other = new AutoUpdateModel();
            Check(other);
            AutoUpdateModel model = new AutoUpdateModel();
            Check(model);
            Download(model);
            bool busy = false;
            other.ErrorInstallerRunning += (s, e) => busy = true;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // While the first install reports progress, the callback starts a second install on
            // the other model, until that model reports busy. other was checked but not
            // downloaded.
            model.InstallProgressChanged += p => { if (p.Progress > 0 && !busy) other.InstallUpdate(); };
            model.InstallComplete += args => done.Set();

            model.InstallUpdate();

            Assert.True(done.Wait(Timeout));
            Assert.True(busy);
        }

        [Fact]
        public void ASkippedUpdateIsMarkedSkipped()
        {
            AutoUpdateModel model = new AutoUpdateModel();
            Check(model);
            // Records the update found by the check as skipped.
            model.SkipUpdate();
            try
            {
                Assert.Equal("available 1.3.0.0 skipped", Check(new AutoUpdateModel()));
            }
            finally
            {
                // Deletes the per-user skip record, named by the update's GUID, so later checks
                // are not marked skipped; it runs even if the assertion fails.
                Registry.CurrentUser.DeleteSubKeyTree(Key + "\\" + model.GetUpdateDownloadInfo().GUID);
            }
        }
    }
}

/*
 * Tests shared framework pieces. A ConfigurationManager is saved and reloaded through
 * ConfigurationService in a fresh temp folder. The wizard navigation flow is driven with a page
 * that skips forward. The work scheduler's order, cancel and idle event are checked, and versions
 * and folder paths are compared. RecordingWork stands in for a work item: it appends to a shared
 * list when it runs and whether it had been cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Configuration;
using log4net;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Xunit;

namespace CalneVio.Common.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void ConfigurationIsSavedAndLoadedBackWithUserAndDeviceSections()
        {
            // The GUID makes the folder new for each run, so a file from an earlier run can't be
            // loaded.
            var folder = new FolderPath(Path.Combine(Path.GetTempPath(), "program-tests", "configuration-" + Guid.NewGuid().ToString("N")));
            var manager = new ConfigurationManager();
            ConfigurationSection window = manager.LoadOrCreateConfigurationSection(manager.UserConfiguration, "MainWindowSettings");
            // 0 is the default the setting is created with; SetValue then stores 800.
            manager.LoadOrCreateConfigurationSetting(window, "width", 0).SetValue(800);
            ConfigurationSection phone = manager.LoadOrCreateConfigurationSection(manager.DeviceConfiguration, "2AB4C6D8");
            manager.LoadOrCreateConfigurationSetting(phone, "AutoBackup", false).SetValue(true);
            manager.LoadOrCreateConfigurationSection(manager.DeviceConfiguration, "11111111");
            // The section 11111111 is committed and then removed, and the reload below must not
            // contain it.
            manager.Commit();
            Assert.True(manager.DeviceConfiguration.RemoveSection("11111111"));
            new ConfigurationService(manager, folder).SaveConfiguration();

            var loaded = new ConfigurationManager();
            new ConfigurationService(loaded, folder).LoadConfiguration();
            // The user setting is read back through LoadOrCreate; the stored 800 wins over the
            // default 0.
            Assert.Equal(800, loaded.LoadOrCreateConfigurationSetting(loaded.LoadOrCreateConfigurationSection(loaded.UserConfiguration, "MainWindowSettings"), "width", 0).GetValue(0));
            Assert.True(loaded.DeviceConfiguration.GetSection("2AB4C6D8").GetSetting("AutoBackup").GetValue(false));
            Assert.Null(loaded.DeviceConfiguration.GetSection("11111111"));
        }

        [Fact]
        public void WizardFlowSkipsGoesBackFinishesAndCancels()
        {
            var flow = new NavigationFlowControlViewModel();
            NavigationContentViewModel first = Page(), skipped = Page(), last = Page();
            // This page is passed over in both directions.
            skipped.ShouldSkipForward = true;
            flow.AddNavigationContent(first);
            flow.AddNavigationContent(skipped);
            flow.AddNavigationContent(last);
            int finished = 0, cancelled = 0;
            flow.OnFinished += (s, e) => finished++;
            flow.OnCancelled += (s, e) => cancelled++;

            flow.NavigateFirst();
            Assert.Same(first, flow.ActiveContent);
            // Next from first lands on last, passing over the skipped page.
            flow.NavigateNext();
            Assert.Same(last, flow.ActiveContent);
            // Back from last also passes over it and returns to first.
            flow.NavigateBack(null);
            Assert.Same(first, flow.ActiveContent);
            // The first call moves to last; the second, on the last page, finishes the flow.
            flow.NavigateNextOrFinish();
            flow.NavigateNextOrFinish();
            Assert.Equal(1, finished);
            Assert.True(flow.IsFinished);
            // Cancelling after the finish still raises OnCancelled once.
            flow.Cancel();
            Assert.Equal(1, cancelled);
        }

        [Fact]
        public void SchedulerRunsInOrderCancelsTheRestAndReportsIdle()
        {
            var scheduler = new DesktopWorkScheduler(LogManager.GetLogger("tests"));
            var idle = new ManualResetEventSlim();
            scheduler.WorkQueueIdleEvent += (s, e) => idle.Set();
            var ran = new List<string>();
            var release = new ManualResetEventSlim();
            var first = new RecordingWork("first", ran, release);
            var second = new RecordingWork("second", ran, null);
            var third = new RecordingWork("third", ran, null);
            scheduler.Schedule(first);
            scheduler.Schedule(second);
            // Waiting until first runs means second is still queued when the queue is cancelled.
            first.Started.Wait(5000);
            // Second is cancelled while queued; third, scheduled after, is not. Second still runs
            // afterwards and records that it was cancelled.
            scheduler.CancelAllWorkItems();
            scheduler.Schedule(third);
            // first is held until released, so the cancel happens while it runs.
            release.Set();

            // Idle fires once all three items are done.
            Assert.True(idle.Wait(5000));
            Assert.Equal(new[] { "first", "second (cancelled)", "third" }, ran);
            Assert.False(scheduler.IsWorkQueueBusy);
        }

        [Fact]
        public void VersionsCompareByNumberAndFoldersByPath()
        {
            // Parts compare as numbers, so 10 in the third part beats 9, however long the other
            // version is.
            Assert.True(new VersionInfo("10.2.10").CompareTo(new VersionInfo("10.2.9.1883")) > 0);
            // Trailing zero parts don't change equality.
            Assert.Equal(new VersionInfo("10.2"), new VersionInfo("10.2.0.0"));
            Assert.Equal("10.2", new VersionInfo("10.2.0.0").CondensedVersion());
            // The trailing slash and the ".." step are resolved before comparing.
            Assert.Equal(new FolderPath("/tmp/program-tests/a/"), new FolderPath("/tmp/program-tests/b/../a"));
            // "a" is not equal to "ab", though one is a prefix of the other.
            Assert.NotEqual(new FolderPath("/tmp/program-tests/a"), new FolderPath("/tmp/program-tests/ab"));
        }

        private static NavigationContentViewModel Page()
        {
            // Both flags are set so the flow can move forward from every page.
            return new NavigationContentViewModel(null, null) { CanNavigateForward = true, IsManualForwardNavigationAllowed = true };
        }

        private class RecordingWork : IWorkItem
        {
            private readonly List<string> _ran;
            private readonly ManualResetEventSlim _release;

            public RecordingWork(string name, List<string> ran, ManualResetEventSlim release)
            {
                Name = name;
                _ran = ran;
                _release = release;
            }

            /// <summary>
            /// Set on entry to Execute, so the test knows the item has started.
            /// </summary>
            public ManualResetEventSlim Started { get; } = new ManualResetEventSlim();
            public string Name { get; }
            public WorkType Type { get { return WorkType.Execute; } }
            public INotifyProgress Progress { get { return null; } }
            public bool IsCompleted { get; private set; }
            public bool IsCancelled { get; private set; }

            public void Execute()
            {
                Started.Set();
                // A null release means no wait. Otherwise the item waits at most 5 seconds for the
                // test to release it.
                _release?.Wait(5000);
                // The mark is added only for items with no release, so first, held while the
                // cancel happens, records its plain name.
                _ran.Add(IsCancelled && _release == null ? Name + " (cancelled)" : Name);
                IsCompleted = true;
            }

            public void Cancel()
            {
                IsCancelled = true;
            }
        }
    }
}

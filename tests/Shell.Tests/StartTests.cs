/*
 * Tests for start-up: choosing old log files to delete, and starting the window state service on
 * the bootstrapper's container. LogFileSource takes a folder, a file pattern and the number of
 * days to keep, and lists the matching files whose last write time is older than that; a missing
 * folder gives an empty list.
 */
using System;
using System.IO;
using System.Linq;
using CalneVio.Services.WindowState;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.UnityExtensions;
using Unity;
using Xunit;

namespace CalneVio.Shell.Tests
{
    public class StartTests
    {
        [Fact]
        public void LogCleanupTakesOnlyMatchingFilesOlderThanTheKeptDays()
        {
            string folder = Path.Combine(Path.GetTempPath(), "program-tests", "logs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            DateTime now = DateTime.Now;
            // With 30 days kept: old.log at 31 days and old.log.1 at 40 match the pattern and are
            // too old, recent.log at 29 days is kept, and old.txt is left out at 60 days because
            // it does not match *.log*.
            Write(folder, "old.log", now.AddDays(-31));
            Write(folder, "old.log.1", now.AddDays(-40));
            Write(folder, "recent.log", now.AddDays(-29));
            Write(folder, "old.txt", now.AddDays(-60));

            var names = new LogFileSource(folder, "*.log*", 30).GetLogFiles(now).Select(f => f.Name).OrderBy(n => n);

            Assert.Equal(new[] { "old.log", "old.log.1" }, names);
            Assert.Empty(new LogFileSource(Path.Combine(folder, "missing"), "*.log*", 30).GetLogFiles(now));
        }

        [Fact]
        public void ThePlatformServicesStartOnTheContainerBeforeItRuns()
        {
            // As App.OnStartup: the Bootstrapper, its container as the Resolver, then the window state service on it.
            Type bootstrapperType = typeof(LogFileSource).Assembly.GetType("CalneVio.Shell.Bootstrapper");
            IUnityContainer resolver = ((UnityBootstrapper)Activator.CreateInstance(bootstrapperType, true)).Container;

            using (var windowState = new WindowStateService(resolver))
            {
                DesktopWindowState? requested = null;
                resolver.Resolve<IEventAggregator>().GetEvent<WindowStateChangeRequested>().Subscribe(state => requested = state);
                // No wait is needed: requested is already set when the call returns, so the event
                // is published on the calling thread.
                windowState.RequestWindowStateChange(DesktopWindowState.Main);
                Assert.Equal(DesktopWindowState.Main, requested);
            }
        }

        /// <summary>
        /// Writes the name as content, then backdates the last write time that the cleanup compares
        /// against now.
        /// </summary>
        private static void Write(string folder, string name, DateTime lastWrite)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            File.SetLastWriteTime(path, lastWrite);
        }
    }
}

/*
 * Tests that the shell's remote file access configuration writes shared folders to its data file
 * and that new instances read them back, even when the file holds XML comments around the folder
 * elements. Adding and removing are each followed by ApplyChanges, which in the first round raises
 * ConfigurationChanged once.
 */
using System;
using System.IO;
using System.Linq;
using CalneVio.Services.Interfaces;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Shell.Tests
{
    public class RemoteAccessTests
    {
        // The program registers this internal class as IRemoteFileAccessConfiguration; the test creates it the same way the container does.
        private static IRemoteFileAccessConfiguration Create()
        {
            // Each call makes a new instance, so every GetSharedFolders call below goes through an
            // instance other than the one that made the change.
            Type type = typeof(LogFileSource).Assembly.GetType("CalneVio.Shell.Services.RemoteAccessConfiguration", true);
            return (IRemoteFileAccessConfiguration)Activator.CreateInstance(type, true);
        }

        [Fact]
        public void SharedFoldersAreSavedToClientSettingsAndLoadedBack()
        {
            string shared = Path.Combine(Path.GetTempPath(), "program-tests", "shared-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(shared);
            IRemoteFileAccessConfiguration configuration = Create();
            int changed = 0;
            configuration.ConfigurationChanged += (s, e) => changed++;

            Assert.True(configuration.AddSharedFolder(RemoteFileAccessCategory.BBVL, new FolderPath(shared)));
            Assert.True(configuration.ApplyChanges());
            Assert.Equal(1, changed);

            Assert.Contains(new FolderPath(shared), Create().GetSharedFolders(RemoteFileAccessCategory.BBVL));
            // Comments in the file (a save keeps what it does not write) do not stop the load.
            string file = typeof(LogFileSource).Assembly.GetType("CalneVio.Shell.Services.RemoteAccessConfiguration", true).GetField("DataFilePath").GetValue(null).ToString();
            // DataFilePath is a static field read through reflection; comments are put before and
            // inside the SharedFolders element and before each Folder element.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<SharedFolders>", "<!-- kept --><SharedFolders><!-- kept -->").Replace("<Folder ", "<!-- kept --><Folder "));
            Assert.Contains(new FolderPath(shared), Create().GetSharedFolders(RemoteFileAccessCategory.BBVL));

            Assert.True(configuration.RemoveSharedFolder(RemoteFileAccessCategory.BBVL, new FolderPath(shared)));
            Assert.True(configuration.ApplyChanges());
            // The null fallback lets the check pass if no list comes back once the category has no
            // folders.
            Assert.DoesNotContain(new FolderPath(shared), Create().GetSharedFolders(RemoteFileAccessCategory.BBVL) ?? Enumerable.Empty<IFolderPath>());
        }
    }
}

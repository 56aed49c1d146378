using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;

namespace CalneVio.Services.Interfaces
{
    /// <summary>The folders the computer shares with its peer devices, by category; changes apply with ApplyChanges.</summary>
    public interface IRemoteFileAccessConfiguration
    {
        IEnumerable<IFolderPath> GetSharedFolders(RemoteFileAccessCategory category);
        IEnumerable<RemoteSharedFolderProperties> GetSharedFoldersWithProperties(RemoteFileAccessCategory category);
        bool AddSharedFolder(RemoteFileAccessCategory category, IFolderPath folderPath, bool readWriteAccess, bool hidden);
        bool AddSharedFolder(RemoteFileAccessCategory category, IFolderPath folderPath);
        bool AddSharedFolder(RemoteFileAccessCategory category, RemoteSharedFolderProperties folderProperties);
        bool RemoveSharedFolder(RemoteFileAccessCategory category, IFolderPath folderPath);
        bool RemoveSharedFolders(RemoteFileAccessCategory category);

        /// <summary>Saves the changes and hands them to the remote access service.</summary>
        bool ApplyChanges();

        /// <summary>Raised when the configuration has been saved.</summary>
        event EventHandler ConfigurationChanged;
    }
}

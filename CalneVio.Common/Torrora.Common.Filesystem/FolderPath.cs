using System;
using System.IO;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// A full path of a folder.
    /// </summary>
    public class FolderPath : FullPath, IFolderPath
    {
        public FolderPath(string path) : base(path)
        {
        }

        public override bool Exists
        {
            get { return Directory.Exists(NativePath); }
        }

        public T Combine<T>(params string[] parts) where T : IFullPath
        {
            string[] all = new string[parts.Length + 1];
            all[0] = OriginalPath;
            parts.CopyTo(all, 1);
            string path = Path.Combine(all);
            return (T)(typeof(IFilePath).IsAssignableFrom(typeof(T)) ? (IFullPath)new FilePath(path) : new FolderPath(path));
        }

        public T CombineWithFileName<T>(string name) where T : IFullPath
        {
            return Combine<T>(name);
        }

        public void EnsureExists()
        {
            Directory.CreateDirectory(NativePath);
        }
    }
}

/*
 * Keeps a path string as given and derives its absolute form each time NativePath is read;
 * equality, hashing and Parent all use that form. Two paths are equal only when they have the same
 * concrete type, so a file path and a folder path with the same text are unequal.
 */
using System;
using System.IO;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// A full path, compared by value (its native form, ignoring case as Windows does).
    /// </summary>
    public abstract class FullPath : IFullPath
    {
        protected FullPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            OriginalPath = path;
        }

        public string OriginalPath { get; private set; }

        public string NativePath
        {
            get
            {
                // A relative path resolves against the current directory on each read. For
                // example, "C:\Data\" gives "C:\Data".
                string full = Path.GetFullPath(OriginalPath);
                // a root keeps its separator: "C:" alone is the drive's current folder
                return full == Path.GetPathRoot(full) ? full : full.TrimEnd(Path.DirectorySeparatorChar);
            }
        }

        public IFolderPath Parent
        {
            get
            {
                string parent = Path.GetDirectoryName(NativePath);
                // GetDirectoryName returns null for a root such as "C:\", so a root's Parent is
                // null.
                return parent == null ? null : new FolderPath(parent);
            }
        }

        public abstract bool Exists { get; }

        public override bool Equals(object obj)
        {
            FullPath other = obj as FullPath;
            return other != null && other.GetType() == GetType() && string.Equals(NativePath, other.NativePath, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Hashes with the same case-insensitive rule as Equals, so equal paths have equal
            // hashes.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(NativePath);
        }

        public override string ToString()
        {
            return OriginalPath;
        }
    }
}

/*
 * A file path over FullPath that checks for, deletes and starts the file through System.IO and
 * Process, using NativePath.
 */
using System.Diagnostics;
using System.IO;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// A full path of a file.
    /// </summary>
    public class FilePath : FullPath, IFilePath
    {
        public FilePath(string path) : base(path)
        {
        }

        public override bool Exists
        {
            get { return File.Exists(NativePath); }
        }

        public void Delete()
        {
            File.Delete(NativePath);
        }

        public IFilePath RenameAncestor(IFolderPath ancestor, string newName)
        {
            // The part below the ancestor is kept and moved under a sibling named newName: with
            // ancestor C:\a\b, file C:\a\b\c\f.txt and name x, the result is C:\a\x\c\f.txt.
            string ancestorPath = ancestor.NativePath;
            string relative = NativePath.Substring(ancestorPath.Length).TrimStart(Path.DirectorySeparatorChar);
            return new FilePath(Path.Combine(Path.GetDirectoryName(ancestorPath), newName, relative));
        }

        public void StartProcess()
        {
            Process.Start(new ProcessStartInfo(NativePath) { WorkingDirectory = Parent.NativePath });
        }
    }
}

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

        public void StartProcess()
        {
            Process.Start(new ProcessStartInfo(NativePath) { WorkingDirectory = Parent.NativePath });
        }
    }
}

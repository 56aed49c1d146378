/*
 * A folder path over FullPath that checks for, creates, deletes and moves the folder through
 * System.IO, and builds child paths from OriginalPath. TryDelete and TryMove turn IO and access
 * failures into false. ValidatePath checks the text alone, without touching the disk.
 */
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

        public bool IsFolderExists
        {
            get { return Exists; }
        }

        public PathValidationResult ValidatePath()
        {
            // The checks run in order on the trimmed text, so only the first failing one is
            // reported; a blank string gives Empty.
            string path = OriginalPath.Trim();
            if (path.Length == 0)
            {
                return PathValidationResult.Empty;
            }
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return PathValidationResult.InvalidCharacters;
            }
            if (!Path.IsPathRooted(path))
            {
                return PathValidationResult.NotRooted;
            }
            // 248 or more characters count as too long: a rooted path of 247 characters gives
            // Success, one of 248 gives TooLong.
            return path.Length >= 248 ? PathValidationResult.TooLong : PathValidationResult.Success;
        }

        public T Combine<T>(params string[] parts) where T : IFullPath
        {
            string[] all = new string[parts.Length + 1];
            all[0] = OriginalPath;
            parts.CopyTo(all, 1);
            string path = Path.Combine(all);
            // A T assignable to IFilePath gets a FilePath, and any other T gets a FolderPath; for
            // example, Combine<IFolderPath>("a", "b") on C:\x gives C:\x\a\b.
            return (T)(typeof(IFilePath).IsAssignableFrom(typeof(T)) ? (IFullPath)new FilePath(path) : new FolderPath(path));
        }

        public T CombineWithFileName<T>(string name) where T : IFullPath
        {
            return Combine<T>(name);
        }

        public bool TryDelete(FolderDeleteOptions options)
        {
            try
            {
                if (Directory.Exists(NativePath))
                {
                    // A missing folder counts as deleted and gives true; with FolderOnly, a folder
                    // that is not empty throws IOException, which gives false.
                    Directory.Delete(NativePath, options == FolderDeleteOptions.AllFilesAndFolders);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool TryMove(IFolderPath destination)
        {
            try
            {
                Directory.Move(NativePath, destination.NativePath);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public void EnsureExists()
        {
            Directory.CreateDirectory(NativePath);
        }
    }
}

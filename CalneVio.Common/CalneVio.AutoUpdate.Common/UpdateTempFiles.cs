using System;
using System.IO;
using System.Xml.Serialization;
using CalneVio.Common.Constants;
using Torrora.Common.Filesystem;

namespace CalneVio.AutoUpdate.Common
{
    /// <summary>
    /// The file hand-off between the updater and the desktop program (BBLink): the desktop program asks for
    /// a check by writing the check file, which the updater watches; the updater hands an available update
    /// over by writing the update info file, which the desktop program watches.
    /// </summary>
    public class UpdateTempFiles
    {
        public static readonly IFolderPath TempFolder = ConstantFolders.ApplicationData.Combine<IFolderPath>("UpdateTemp");
        private const string CheckUpdateFileName = "CheckUpdate.tmp";
        private const string UpdateInfoFileName = "UpdateInfo.xml";
        public const string NoProgressParameter = "/noprogress";
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(UpdateDwonloadInfo));
        private static string _checkRequest;

        private readonly UpdateProcess _process;
        private FileSystemWatcher _watcher;

        public UpdateTempFiles(UpdateProcess process)
        {
            _process = process;
        }

        /// <summary>
        /// Run when the other side writes the file this side watches.
        /// </summary>
        public FileWatcherAction UpdateCheckAction { get; set; }

        private static string CheckUpdateFile
        {
            get { return Path.Combine(TempFolder.NativePath, CheckUpdateFileName); }
        }

        private static string UpdateInfoFile
        {
            get { return Path.Combine(TempFolder.NativePath, UpdateInfoFileName); }
        }

        /// <summary>
        /// Starts watching: the updater watches for check requests, the desktop program for update info.
        /// </summary>
        public void FileWatch()
        {
            TempFolder.EnsureExists();
            _watcher = new FileSystemWatcher(TempFolder.NativePath, _process == UpdateProcess.BBLink ? UpdateInfoFileName : CheckUpdateFileName);
            _watcher.Created += OnWatchedFileWritten;
            _watcher.Changed += OnWatchedFileWritten;
            _watcher.EnableRaisingEvents = true;
        }

        private void OnWatchedFileWritten(object sender, FileSystemEventArgs e)
        {
            FileWatcherAction action = UpdateCheckAction;
            if (action != null && File.Exists(e.FullPath))
            {
                if (_process != UpdateProcess.BBLink)
                {
                    // The updater keeps the check request's parameter for the check it starts (TakeCheckRequest).
                    string request;
                    try
                    {
                        using (var reader = new StreamReader(new FileStream(e.FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                        {
                            request = reader.ReadToEnd();
                        }
                    }
                    catch (IOException)
                    {
                        return;
                    }
                    if (request.Length == 0)
                    {
                        // Still being written: its Changed event follows.
                        return;
                    }
                    // The time of the request, then its parameter.
                    int newline = request.IndexOf('\n');
                    _checkRequest = newline < 0 ? string.Empty : request.Substring(newline + 1).Trim();
                }
                action();
            }
        }

        /// <summary>
        /// Takes the check request that the desktop program made: true when it asked to see the check's result,
        /// false when it asked for a silent check (/noprogress) or when none is pending (the updater's own checks).
        /// </summary>
        public static bool TakeCheckRequest()
        {
            string request = System.Threading.Interlocked.Exchange(ref _checkRequest, null);
            return request != null && request != NoProgressParameter;
        }

        /// <summary>
        /// True when the updater has handed over an update.
        /// </summary>
        public bool UpdateAvailable()
        {
            return GetUpdateInfo() != null;
        }

        /// <summary>
        /// The desktop program asks the updater for a silent check (at its start).
        /// </summary>
        public static void BBLinkCheckUpdate()
        {
            BBLinkCheckUpdate(NoProgressParameter);
        }

        /// <summary>
        /// The desktop program asks the updater for a check; with /noprogress the updater stays silent unless it
        /// finds an update, else it shows the result.
        /// </summary>
        public static void BBLinkCheckUpdate(string parameter)
        {
            TempFolder.EnsureExists();
            File.WriteAllText(CheckUpdateFile, DateTime.Now.ToString("o") + Environment.NewLine + parameter);
        }

        /// <summary>
        /// The updater hands an update over to the desktop program.
        /// </summary>
        /// <returns>false when the file could not be written</returns>
        public static bool SetUpdateInfo(UpdateDwonloadInfo info)
        {
            try
            {
                TempFolder.EnsureExists();
                using (FileStream stream = File.Create(UpdateInfoFile))
                {
                    Serializer.Serialize(stream, info);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The update the updater handed over, or null.
        /// </summary>
        public static UpdateDwonloadInfo GetUpdateInfo()
        {
            try
            {
                using (FileStream stream = File.OpenRead(UpdateInfoFile))
                {
                    return (UpdateDwonloadInfo)Serializer.Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Removes the check request and the handed-over update info.
        /// </summary>
        public static void CleanWatchFiles()
        {
            File.Delete(CheckUpdateFile);
            File.Delete(UpdateInfoFile);
        }

        /// <summary>
        /// Removes the downloaded update files.
        /// </summary>
        public static void CleanDownloadFiles()
        {
            string updates = ConstantFolders.ApplicationData.Combine<IFolderPath>("Updates").NativePath;
            if (Directory.Exists(updates))
            {
                Directory.Delete(updates, true);
            }
        }
    }
}

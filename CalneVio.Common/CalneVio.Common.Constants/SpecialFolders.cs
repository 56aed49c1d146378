using System;
using System.IO;

namespace CalneVio.Common.Constants
{
    /// <summary>The user's folders the program works with.</summary>
    public static class SpecialFolders
    {
        /// <summary>The localized name of the videos folder, for systems that have none of their own.</summary>
        public static string MyVideosFolderHardcoded { get; set; }

        public static string MyVideos
        {
            get
            {
                string videos = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                return string.IsNullOrEmpty(videos)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), MyVideosFolderHardcoded ?? "My Videos")
                    : videos;
            }
        }
    }
}

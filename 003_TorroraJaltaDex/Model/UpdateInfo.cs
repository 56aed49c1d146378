namespace CalneVio.AutoUpdate.Model
{
    /// <summary>
    /// Update information related with version
    /// </summary>
    public struct UpdateInfo
    {
        /// <summary>
        /// Gets or sets Name
        /// </summary>
        public string Name
        {
            // In a default UpdateInfo every string is null and Skipped is false.
            get; set;
        }

        /// <summary>
        /// Gets or sets Version
        /// </summary>
        public string Version
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets Bundle
        /// </summary>
        public string Bundle
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets Description
        /// </summary>
        public string Description
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets Billboard
        /// </summary>
        public string Billboard
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets ReleaseNotesUrl
        /// </summary>
        public string ReleaseNotesUrl
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets Skipped version state
        /// </summary>
        public bool Skipped
        {
            // UpdateInfo is a struct, so setting Skipped on a copy leaves the original unchanged.
            get; set;
        }
    }
}

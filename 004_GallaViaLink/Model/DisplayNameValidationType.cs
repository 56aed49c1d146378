namespace CalneVio.Shell.Model
{
    /// <summary>
    /// Which naming rules a display name is checked against.
    /// </summary>
    public enum DisplayNameValidationType
    {
        /// <summary>
        /// Letters, digits and hyphens, up to 15 characters.
        /// </summary>
        Device,
        /// <summary>
        /// File-name-safe, up to 20 characters; also the fallback.
        /// </summary>
        Desktop
    }
}

namespace CalneVio.AutoUpdate.Model
{
    /// <summary>
    /// Event argunments which is raised when all of data download process are done.
    /// </summary>
    public struct InstallCompleteArgs
    {
        /// <summary>
        /// If error occured during downloading, this arg value should be true.
        /// </summary>
        public bool ErrorOccurred;

        /// <summary>
        /// Initializes a new instance of the InstallCompleteArgs structure.
        /// </summary>
        /// <param name="errorOccurred">If error occur during data</param>
        public InstallCompleteArgs(bool errorOccurred)
        {
            // As a struct, a default value also has ErrorOccurred false, so it reads as a run
            // without errors.
            ErrorOccurred = errorOccurred;
        }
    }
}

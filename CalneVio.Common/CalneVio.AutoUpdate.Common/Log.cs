namespace CalneVio.AutoUpdate.Common
{
    /// <summary>
    /// Receives a line for the log.
    /// </summary>
    public delegate void Log(string logLine);
}

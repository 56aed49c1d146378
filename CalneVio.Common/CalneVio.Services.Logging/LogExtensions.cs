using log4net;

namespace CalneVio.Services.Logging
{
    public static class LogExtensions
    {
        /// <summary>
        /// Logs an informational message with its log id, as [id] message.
        /// </summary>
        public static void InfoFormat(this ILog log, uint logId, string format, params object[] args)
        {
            log.InfoFormat("[{0:X8}] {1}", logId, string.Format(format, args));
        }
    }
}

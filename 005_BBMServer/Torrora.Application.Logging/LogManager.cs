#pragma warning disable 1591
using log4net;

namespace Torrora.Application.Logging
{
	public static class LogManager
	{
		public static class BBMSLogger
		{
			private static readonly ILog Log = log4net.LogManager.GetLogger("BBMSLogger");

			public static void WriteToLog(int eventId, string[] values)
			{
				// Every entry is written at error level, e.g. "3001: Profile validation failed".
				Log.ErrorFormat("{0}: {1}", eventId, string.Join("; ", values));
			}
		}
	}
}

#pragma warning disable 1591

namespace Torrora.Application.Utilities.Constants
{
	public static class LogConstants
	{
		public static class Transcoder
		{
			/// <summary>
			/// Event id passed to WriteToLog when a profile or graph fails.
			/// </summary>
			public const int ProfileValidationFailed = 3001;
		}
	}
}

#pragma warning disable 1591

namespace Torrora.Media.Videos.Interface
{
	/// <summary>
	/// Cast to int and handed to the native graph's SetVideoFormat.
	/// </summary>
	public enum VideoEncoder
	{
		MPEG4 = 0,
		H264 = 1
	}
}

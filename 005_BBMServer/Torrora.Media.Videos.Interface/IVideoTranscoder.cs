#pragma warning disable 1591

namespace Torrora.Media.Videos.Interface
{
	public interface IVideoTranscoder
	{
		/// <summary>
		/// DirectShowTranscoder returns 0 from GetDuration and GetCurrentPosition while idle.
		/// </summary>
		bool IsAvailable();
		void SetGraphFolderPath(string graphFolderPath);
		void Transcode(TranscodeProfile profile);
		long GetDuration();
		long GetCurrentPosition();
	}
}

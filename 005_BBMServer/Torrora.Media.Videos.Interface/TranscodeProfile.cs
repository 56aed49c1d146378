#pragma warning disable 1591

namespace Torrora.Media.Videos.Interface
{
	/// <summary>
	/// Settings for one DirectShowTranscoder run; only InputFile is checked before the graph is
	/// built.
	/// </summary>
	public class TranscodeProfile
	{
		public string InputFile { get; set; }
		public string OutputFile { get; set; }
		public uint Width { get; set; }
		public uint Height { get; set; }
		public double FrameRate { get; set; }
		public int VideoBitRate { get; set; }
		public int AudioSampleRate { get; set; }
		public int AudioBitRate { get; set; }
		public VideoEncoder VideoEncoder { get; set; }
	}
}

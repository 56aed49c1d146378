/*
 * Test fixture that makes short clips with ffmpeg in a new temp folder, gives out their paths by
 * file name, and deletes the folder and everything in it on dispose.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Transcoder.Tests
{
	// Clips made with ffmpeg for the tests, and a registry of their own under Mono.
	public class Clips : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "transcoder-tests-" + Guid.NewGuid().ToString("N"));

		static Clips()
		{
			// The static constructor sets this once per process, before any instance exists, and
			// each run gets its own folder.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "transcoder-tests-registry-" + Guid.NewGuid().ToString("N")));
		}

		public Clips()
		{
			Directory.CreateDirectory(Folder);
			// Each clip pairs a test pattern with a two-second 440 Hz tone; long.mp4 has 60
			// seconds of 1280x720 video at 30 fps, long enough for a transcode of it to be stopped
			// midway.
			Make("clip.mp4", "testsrc=size=320x240:rate=25:duration=2", "-c:v mpeg4 -c:a aac");
			Make("clip.avi", "testsrc=size=320x240:rate=25:duration=2", "-c:v mpeg4 -c:a mp3");
			Make("long.mp4", "testsrc=size=1280x720:rate=30:duration=60", "-c:v mpeg4 -c:a aac");
		}

		public string this[string name]
		{
			get { return Path.Combine(Folder, name); }
		}

		private void Make(string name, string video, string codecs)
		{
			string arguments = "-v error -y -f lavfi -i " + video + " -f lavfi -i sine=frequency=440:duration=2 " + codecs + " " + this[name];
			using (Process ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", arguments) { UseShellExecute = false }))
			{
				ffmpeg.WaitForExit();
			}
		}

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}
	}
}

// Example: transcodes a video to another size, printing progress, then the output's probed properties.
// Usage: TranscodeExample <input> <output> <width> <height>
using System;
using System.Threading;
using Torrora.Media.Videos.Transcoder;

internal static class Program
{
	private static int Main(string[] args)
	{
		// Any other argument count prints the usage and exits with code 2.
		if (args.Length != 4)
		{
			Console.WriteLine("Usage: TranscodeExample <input> <output> <width> <height>");
			return 2;
		}
		// Sets up log4net with its basic console setup before the transcoder is built.
		log4net.Config.BasicConfigurator.Configure();
		using (BBTranscoder transcoder = new BBTranscoder())
		{
			transcoder.SetFileInput(args[0]);
			transcoder.SetOutput(args[1]);
			transcoder.SetWidth(uint.Parse(args[2]));
			transcoder.SetHeight(uint.Parse(args[3]));
			Exception failure = null;
			// Transcode runs on a worker thread so that the main thread can poll progress. An
			// exception is kept in failure and is reported only after the thread has ended.
			Thread worker = new Thread(() => { try { transcoder.Transcode(); } catch (Exception e) { failure = e; } });
			worker.Start();
			// Join returns false every 200 ms while the worker runs, so progress prints about five
			// times a second.
			while (!worker.Join(200))
			{
				long duration = transcoder.GetDuration();
				if (duration > 0)
				{
					// For example, position 30 of duration 120 prints 25%. The duration > 0 check
					// above skips printing until the duration is known.
					Console.WriteLine("progress {0}%", transcoder.GetCurrentPos() * 100 / duration);
				}
			}
			// Commit runs only when Transcode threw nothing. A false result from Commit is
			// reported as "stopped" and exits with code 1.
			if (failure != null || !transcoder.Commit())
			{
				Console.WriteLine("failed: {0}", failure != null ? failure.Message : "stopped");
				return 1;
			}
			Console.WriteLine("progress 100%");
			SourceProperties output = transcoder.GetVideoSettings(args[1]);
			Console.WriteLine("{0}: {1}x{2} {3} fps, video {4} b/s ({5}), audio {6} Hz {7} b/s, {8} s, {9}",
				args[1], output.GetWidth(), output.GetHeight(), output.GetFPS(), output.GetVideoBitRate(), output.GetFourCCCode(),
				output.GetAudioSampleRate(), output.GetAudioBitRate(), output.GetDuration(), output.GetContainerFormat());
		}
		return 0;
	}
}

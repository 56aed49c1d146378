/*
 * Tests for the video transcoder wrappers, all sharing one Clips fixture. BBTranscoder is set up
 * through setters, then Transcode writes output that Commit must confirm before it appears at the
 * output path; it also probes sources and makes thumbnails. DirectShowTranscoder takes a whole
 * TranscodeProfile and writes a graph file into the folder it was given. Failures come out as
 * BBTException with an error code, or as ArgumentException for settings that fail validation.
 */
using System;
using System.IO;
using System.Threading;
using log4net.Appender;
using Microsoft.Win32;
using Torrora.Media.Videos.Interface;
using Torrora.Media.Videos.Transcoder;
using Xunit;

namespace Transcoder.Tests
{
	public class TranscoderTests : IClassFixture<Clips>
	{
		/// <summary>
		/// One fixture serves every test in the class, so each test writes its outputs under
		/// distinct names in the same folder.
		/// </summary>
		private readonly Clips clips;

		public TranscoderTests(Clips clips)
		{
			this.clips = clips;
		}

		[Fact]
		public void ProbesASource()
		{
			using (BBTranscoder transcoder = new BBTranscoder())
			{
				SourceProperties source = transcoder.GetVideoSettings(clips["clip.mp4"]);

				// Width, height, audio sample rate, stream count and successful stream count in
				// one comparison; 320x240 and two streams match how Clips made clip.mp4.
				Assert.Equal(new uint[] { 320, 240, 44100, 2, 2 }, new[] { source.GetWidth(), source.GetHeight(), source.GetAudioSampleRate(), source.GetNumberOfStreams(), source.GetSuccessfulStreams() });
				Assert.Equal(25.0, source.GetFPS(), 3);
				// Two, matching the clip's two-second length.
				Assert.Equal(2, source.GetDuration());
				Assert.Equal("mp4v", source.GetFourCCCode());
				Assert.True(source.GetVideoBitRate() > 0);
				Assert.Equal(ContainerFormat.FORMAT_CONTAINER_MP4, source.GetContainerFormat());
				Assert.Equal(new Guid("73647561-0000-0010-8000-00AA00389B71"), source.AudioMajorType);
			}
		}

		[Fact]
		public void TranscodesWithTheSettingsThenCommits()
		{
			string output = Path.Combine(clips.Folder, "out.3gp");
			using (BBTranscoder transcoder = new BBTranscoder())
			{
				transcoder.SetFileInput(clips["clip.mp4"]);
				transcoder.SetOutput(output);
				transcoder.SetWidth(176);
				transcoder.SetHeight(144);
				transcoder.SetResizeMode(VideoResizeMode.RESIZE_MODE_STRETCH);
				transcoder.SetFPS(15);
				transcoder.SetAudioSampleRate(22050);
				transcoder.SetContainerFormat(ContainerFormat.FORMAT_CONTAINER_3GP);

				// Transcode runs to the end, with the position equal to the duration, but nothing
				// is at the output path until Commit returns true.
				transcoder.Transcode();
				Assert.False(File.Exists(output));
				Assert.Equal(transcoder.GetDuration(), transcoder.GetCurrentPos());
				Assert.True(transcoder.Commit());

				// Probing the committed file shows the width, height, audio rate, frame rate and
				// container that were set all took effect.
				SourceProperties result = transcoder.GetVideoSettings(output);
				Assert.Equal(new uint[] { 176, 144, 22050 }, new[] { result.GetWidth(), result.GetHeight(), result.GetAudioSampleRate() });
				Assert.Equal(15.0, result.GetFPS(), 3);
				Assert.Equal(ContainerFormat.FORMAT_CONTAINER_3GP, result.GetContainerFormat());
			}
		}

		[Fact]
		public void GivesAThumbnailOfTheDesiredHeight()
		{
			using (BBTranscoder transcoder = new BBTranscoder())
			{
				SourceProperties source = transcoder.GetVideoSettingsAndThumbnail(clips["clip.mp4"], 1, 120);

				// The height asked for is 120, and the width follows the source's shape: 320x240
				// scales to 160x120.
				Assert.Equal(160, source.Thumbnail.Width);
				Assert.Equal(120, source.Thumbnail.Height);
				Assert.Throws<BBTException>(() => transcoder.GetVideoThumbnail(clips["clip.mp4"], 320, 240, 30, 0));
			}
		}

		[Fact]
		public void ChecksTheEncodersInTheLoadFromFolder()
		{
			string filters = Path.Combine(clips.Folder, "filters") + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(filters);
			// Empty files with these names are enough, since the check goes by which files are in
			// the folder; none of them makes the AAC encoder count as present.
			foreach (string filter in new[] { "mcm4ve.ax", "mciscaler.ax", "mcfrc.ax", "mcar.ax", "mcmp4mux.ax" })
			{
				File.WriteAllText(filters + filter, "");
			}
			// With MONO_REGISTRY_PATH set by Clips, on Mono this key goes into the per-run
			// registry folder.
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Research In Motion\GallaViaTranscoder"))
			{
				key.SetValue("LoadFrom", filters);
			}

			EncoderStatus status = BBTranscoder.ValidateEncoders();

			Assert.True(status.Mpeg4Encoder);
			Assert.False(status.AacEncoder);
			Assert.True(status.Mp4Multiplexer);
		}

		[Fact]
		public void TranscodesByProfileAndSavesTheGraph()
		{
			DirectShowTranscoder transcoder = new DirectShowTranscoder();
			transcoder.SetGraphFolderPath(clips.Folder);
			string output = Path.Combine(clips.Folder, "profile.mp4");

			// The AVI input goes through the DirectShow pipeline, and a graph file named after the
			// input with a .GRF extension lands in the graph folder.
			transcoder.Transcode(new TranscodeProfile { InputFile = clips["clip.avi"], OutputFile = output, Width = 160, Height = 120 });

			Assert.Equal(transcoder.GetDuration(), transcoder.GetCurrentPosition());
			Assert.Contains("Pipeline: DirectShow", File.ReadAllText(clips["clip.GRF"]));
			using (BBTranscoder probe = new BBTranscoder())
			{
				Assert.Equal(160u, probe.GetVideoSettings(output).GetWidth());
			}
		}

		[Fact]
		public void ChoosesThePipelineByExtension()
		{
			DirectShowTranscoder byProfile = new DirectShowTranscoder();
			byProfile.SetGraphFolderPath(Path.Combine(clips.Folder, "graphs"));
			Directory.CreateDirectory(Path.Combine(clips.Folder, "graphs"));
			// The MP4 input goes through the other pipeline, as the saved graph file shows; the
			// folder is only created after SetGraphFolderPath, so it just has to exist by the time
			// Transcode runs.
			byProfile.Transcode(new TranscodeProfile { InputFile = clips["clip.mp4"], OutputFile = Path.Combine(clips.Folder, "mc.mp4"), Width = 160, Height = 120 });
			Assert.Contains("Pipeline: MainConcept", File.ReadAllText(Path.Combine(clips.Folder, "graphs", "clip.GRF")));

			using (BBTranscoder noFallback = new BBTranscoder(false))
			{
				noFallback.SetFileInput(clips["clip.avi"]);
				noFallback.SetOutput(Path.Combine(clips.Folder, "nofallback.mp4"));
				// With false passed, the AVI input is not transcoded and fails with this error
				// code instead.
				BBTException error = Assert.Throws<BBTException>(() => noFallback.Transcode());
				Assert.Equal(unchecked((int)0x80004001), error.getErrorCode());
			}
		}

		[Fact]
		public void ValidatesAndLogsTheProfile()
		{
			MemoryAppender log = new MemoryAppender();
			// The memory appender keeps log events so the test can look for the validation
			// message.
			log4net.Config.BasicConfigurator.Configure(log);

			// An empty profile is logged as failure 3001 and thrown as ArgumentException; a
			// BBTranscoder with an input but no output also throws ArgumentException.
			Assert.Throws<ArgumentException>(() => new DirectShowTranscoder().Transcode(new TranscodeProfile()));
			Assert.Contains(log.GetEvents(), e => e.RenderedMessage == "3001: Profile validation failed");
			using (BBTranscoder transcoder = new BBTranscoder())
			{
				transcoder.SetFileInput(clips["clip.mp4"]);
				Assert.Throws<ArgumentException>(() => transcoder.Transcode());
			}
		}

		[Fact]
		public void WrapsEngineFailuresInBBTException()
		{
			string broken = Path.Combine(clips.Folder, "broken.mp4");
			File.WriteAllText(broken, "not a video");
			using (BBTranscoder transcoder = new BBTranscoder())
			{
				// A missing file and one that is not a video give different error codes; the
				// second error's message names the input, and Commit returns false because nothing
				// was produced.
				Assert.Equal(unchecked((int)0x80070002), Assert.Throws<BBTException>(() => transcoder.GetVideoSettings(Path.Combine(clips.Folder, "missing.mp4"))).getErrorCode());

				transcoder.SetFileInput(broken);
				transcoder.SetOutput(Path.Combine(clips.Folder, "broken-out.mp4"));
				BBTException error = Assert.Throws<BBTException>(() => transcoder.Transcode());
				Assert.Equal(unchecked((int)0x80004005), error.getErrorCode());
				Assert.Contains("broken.mp4", error.Message);
				Assert.False(transcoder.Commit());
			}
		}

		[Fact]
		public void StopDiscardsTheOutput()
		{
			string output = Path.Combine(clips.Folder, "stopped.mp4");
			using (BBTranscoder transcoder = new BBTranscoder())
			{
				transcoder.SetFileInput(clips["long.mp4"]);
				transcoder.SetOutput(output);
				// Transcode runs on its own thread so this one can call Stop once the position
				// moves past zero.
				Thread worker = new Thread(transcoder.Transcode);
				worker.Start();
				SpinWait.SpinUntil(() => transcoder.GetCurrentPos() > 0, 30000);

				transcoder.Stop();

				// Stop makes Transcode return early: the worker ends short of the duration, Commit
				// fails, and neither the output nor a .part file is left behind.
				Assert.True(worker.Join(30000));
				Assert.True(transcoder.GetCurrentPos() < transcoder.GetDuration());
				Assert.False(transcoder.Commit());
				Assert.False(File.Exists(output) || File.Exists(output + ".part"));
			}
		}
	}
}

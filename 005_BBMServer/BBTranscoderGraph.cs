/*
 * Drives the native graph engine through raw pointers to probe a source, grab a thumbnail frame
 * and transcode into a pending file. The GraphRunner serves probing and thumbnails, the filter
 * graph and TranscodeRunner serve a transcode, and FinalizeTranscode destroys and zeroes all
 * three. Transcode marks completion only for a run that ends unstopped and without error, and
 * Commit uses that mark to move the pending file over the output or to delete it.
 */
#pragma warning disable 1591
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using Microsoft.Win32;

using Torrora.Media.Videos.Interface;
using bbt;
using bbt.directshow;

namespace Torrora.Media.Videos.Transcoder
{
	// The half of BBTranscoder that drives the graph engine (bbt).
	public partial class BBTranscoder
	{
		private const int E_NOTIMPL = unchecked((int)0x80004001);
		/// <summary>
		/// Times are counted in these units, so one unit is 100 ns.
		/// </summary>
		private const long UnitsPerSecond = 10000000;
		private volatile bool m_completed;

		protected static void InitializeBBT()
		{
			initialized = true;
		}

		/// <summary>
		/// Frees native objects left from earlier use before resetting the defaults; the filter
		/// path stays null when the registry key is absent.
		/// </summary>
		protected virtual void Init()
		{
			FinalizeTranscode();
			m_processing = false;
			m_completed = false;
			m_resizeMode = VideoResizeMode.RESIZE_MODE_SCALE;
			m_containerFormat = ContainerFormat.FORMAT_CONTAINER_MP4;
			m_videoEncoder = VideoEncoder.MPEG4;
			using (RegistryKey transcoderKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Research In Motion\GallaViaTranscoder", false))
			{
				m_filterPath = transcoderKey == null ? null : (string)transcoderKey.GetValue("LoadFrom");
			}
		}

		protected virtual unsafe void FinalizeTranscode()
		{
			if (m_runner != (TranscodeRunner*)0)
			{
				TranscodeRunner.Destroy(m_runner);
				m_runner = (TranscodeRunner*)0;
			}
			if (m_graph != (DirectShowFilterGraph*)0)
			{
				DirectShowFilterGraph.Destroy(m_graph);
				m_graph = (DirectShowFilterGraph*)0;
			}
			if (m_pRunner != (GraphRunner*)0)
			{
				GraphRunner.Destroy(m_pRunner);
				m_pRunner = (GraphRunner*)0;
			}
		}

		private unsafe void OpenSource(string filePath)
		{
			if (m_pRunner != (GraphRunner*)0)
			{
				GraphRunner.Destroy(m_pRunner);
			}
			m_pRunner = GraphRunner.Create(filePath);
			int hr = m_pRunner->Probe();
			if (hr < 0)
			{
				// After a failed probe the runner stays assigned until the next open or
				// FinalizeTranscode destroys it.
				throw new BBTException(hr, "Cannot read the source " + filePath);
			}
		}

		public virtual unsafe SourceProperties GetVideoSettings(string filePath)
		{
			OpenSource(filePath);
			SourceProperties properties = new SourceProperties();
			properties.SetWidth(m_pRunner->Width);
			properties.SetHeight(m_pRunner->Height);
			// For example 400,000 units per frame gives 25 fps; a zero or negative frame time
			// gives 0.
			properties.SetFPS(m_pRunner->AvgTimePerFrame > 0 ? (double)UnitsPerSecond / m_pRunner->AvgTimePerFrame : 0);
			properties.SetVideoBitRate(m_pRunner->VideoBitRate);
			properties.SetAudioSampleRate(m_pRunner->AudioSampleRate);
			properties.SetAudioBitRate(m_pRunner->AudioBitRate);
			properties.SetNumberOfStreams(m_pRunner->NumberOfStreams);
			properties.SetSuccessfulStreams(m_pRunner->SuccessfulStreams);
			// A major brand whose text starts with "3g" marks the source as 3GP; any other brand,
			// including none, is taken as MP4.
			properties.SetContainerFormat(FourCCToString(m_pRunner->MajorBrand).StartsWith("3g") ? ContainerFormat.FORMAT_CONTAINER_3GP : ContainerFormat.FORMAT_CONTAINER_MP4);
			properties.SetFourCCCode(FourCCToString(m_pRunner->VideoFourCC));
			// Half a second is added before the integer division so the duration rounds to the
			// nearest second, e.g. 25,000,000 units gives 3.
			properties.SetDuration((m_pRunner->Duration + UnitsPerSecond / 2) / UnitsPerSecond);
			properties.AudioMajorType = UnmanagedGUIDToGuid(&m_pRunner->AudioMajorType);
			properties.AudioSubType = UnmanagedGUIDToGuid(&m_pRunner->AudioSubType);
			return properties;
		}

		public virtual SourceProperties GetVideoSettingsAndThumbnail(string filePath, int offsetInSeconds, int desiredHeight)
		{
			SourceProperties properties = GetVideoSettings(filePath);
			properties.Thumbnail = GetVideoThumbnail(filePath, (int)properties.GetWidth(), (int)properties.GetHeight(), offsetInSeconds, desiredHeight);
			return properties;
		}

		public virtual unsafe Bitmap GetVideoThumbnail(string filePath, int width, int height, int offsetInSeconds, int desiredHeight)
		{
			// Keeps the aspect ratio, e.g. 640x480 with a desired height of 120 becomes 160x120,
			// truncating by integer division; a desired height or source height of zero or less
			// keeps the given size.
			if (desiredHeight > 0 && height > 0)
			{
				width = width * desiredHeight / height;
				height = desiredHeight;
			}
			OpenSource(filePath);
			Bitmap thumbnail = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			BitmapData data = thumbnail.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			int hr;
			try
			{
				hr = m_pRunner->GrabFrame(offsetInSeconds * UnitsPerSecond, (uint)width, (uint)height, (byte*)data.Scan0, data.Stride);
			}
			finally
			{
				thumbnail.UnlockBits(data);
			}
			if (hr < 0)
			{
				thumbnail.Dispose();
				throw new BBTException(hr, "No frame at " + offsetInSeconds + "s in " + filePath);
			}
			return thumbnail;
		}

		public virtual unsafe long GetDuration()
		{
			TranscodeRunner* runner = m_runner;
			return runner != (TranscodeRunner*)0 ? runner->GetDuration() : 0;
		}

		public virtual unsafe long GetCurrentPos()
		{
			TranscodeRunner* runner = m_runner;
			return runner != (TranscodeRunner*)0 ? runner->GetCurrentPosition() : 0;
		}

		// Transcodes into a pending file beside the output; Commit() puts it in place.
		public virtual unsafe void Transcode()
		{
			Validate();
			FinalizeTranscode();
			m_completed = false;
			m_graph = DirectShowFilterGraph.Create(m_file);
			int hr;
			// The pipeline built from the registry filter path is used when the file qualifies;
			// otherwise the generic source render is used only with the fallback flag, and without
			// it the transcode fails with E_NOTIMPL before anything runs.
			if (UseMainConcept(m_file))
			{
				hr = m_graph->BuildMainConceptPipeline(m_filterPath);
			}
			else if (m_useDirectShowFallback)
			{
				hr = m_graph->RenderSource();
			}
			else
			{
				throw new BBTException(E_NOTIMPL, "No MainConcept pipeline for " + m_file);
			}
			if (hr < 0)
			{
				throw new BBTException(hr, "Cannot build the graph for " + m_file);
			}
			m_graph->SetVideoFormat(m_width, m_height, m_fps, m_vbr, (int)m_resizeMode, (int)m_videoEncoder, (int)m_profile);
			m_graph->SetAudioFormat(m_audioSampleRate, m_abr);
			m_graph->SetOutput(PendingOutput, (int)m_containerFormat);
			// Set before Run so that a Stop during the run can clear it; a cleared flag makes the
			// method return with no error and no completion mark, so Commit then deletes the
			// pending file.
			m_processing = true;
			m_runner = TranscodeRunner.Create(m_graph);
			hr = m_runner->Run();
			if (!m_processing)
			{
				return;
			}
			m_processing = false;
			if (hr < 0)
			{
				throw new BBTException(hr, "Transcoding " + m_file + " failed: " + m_runner->GetLastError());
			}
			m_completed = true;
		}

		public virtual unsafe void Stop()
		{
			m_processing = false;
			TranscodeRunner* runner = m_runner;
			if (runner != (TranscodeRunner*)0)
			{
				runner->Stop();
			}
		}

		// Puts a completed transcode in place of the output; a stopped or failed one is discarded.
		public virtual bool Commit()
		{
			if (!m_completed)
			{
				File.Delete(PendingOutput);
				return false;
			}
			// File.Move fails when the target exists, so the old output is deleted first.
			File.Delete(m_output);
			File.Move(PendingOutput, m_output);
			m_completed = false;
			return true;
		}

		private string PendingOutput
		{
			get { return m_output + ".part"; }
		}

		private static string FourCCToString(uint fourcc)
		{
			char[] code = new char[4];
			for (int i = 0; i < 4; i++)
			{
				// The lowest byte becomes the first character, so the code reads in stored order;
				// a value of zero gives an empty string.
				code[i] = (char)((fourcc >> (8 * i)) & 0xFF);
			}
			return fourcc == 0 ? string.Empty : new string(code);
		}
	}
}

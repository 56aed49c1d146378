/*
 * Transcodes synchronously from a profile: previous native objects are destroyed, a new graph is
 * built for the input, the profile's formats and output are set, and the run's HRESULT decides
 * whether it throws.
 */
#pragma warning disable 1591
using System;
using System.IO;

using Microsoft.Win32;

using Torrora.Application.Utilities.Constants;
using Torrora.Media.Videos.Interface;
using bbt.directshow;

namespace Torrora.Media.Videos.Transcoder
{
	// The half of DirectShowTranscoder that drives the graph engine (bbt.directshow).
	public partial class DirectShowTranscoder
	{
		protected static void Initialize()
		{
			initialized = true;
		}

		protected virtual void Init()
		{
			Destroy();
			m_processing = false;
			m_graphFolderPath = string.Empty;
			using (RegistryKey transcoderKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Research In Motion\GallaViaTranscoder", false))
			{
				m_filterPath = transcoderKey == null ? null : (string)transcoderKey.GetValue("LoadFrom");
			}
		}

		protected virtual unsafe void Destroy()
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
		}

		public virtual unsafe void Transcode(TranscodeProfile profile)
		{
			Validate(profile);
			Destroy();
			m_file = profile.InputFile;
			m_graph = DirectShowFilterGraph.Create(m_file);
			// Files with the qualifying extension get the pipeline built from the registry filter
			// path; any other file is rendered by the generic source render.
			int hr = IsMainConceptExtension(m_file) ? m_graph->BuildMainConceptPipeline(m_filterPath) : m_graph->RenderSource();
			if (hr < 0)
			{
				LogAndThrowException("Cannot build the graph for " + m_file, LogConstants.Transcoder.ProfileValidationFailed, "InputFile");
			}
			m_graph->SetVideoFormat(profile.Width, profile.Height, profile.FrameRate, profile.VideoBitRate, (int)VideoResizeMode.RESIZE_MODE_SCALE, (int)profile.VideoEncoder, (int)VideoProfile.MPEG4_SP_LEVEL0);
			m_graph->SetAudioFormat(profile.AudioSampleRate, profile.AudioBitRate);
			// The container follows the output extension case-insensitively: ".3gp" or ".3G2"
			// gives 3GP, and anything else, including no extension, gives MP4.
			bool is3gp = (Path.GetExtension(profile.OutputFile) ?? "").ToUpperInvariant().StartsWith(".3G");
			m_graph->SetOutput(profile.OutputFile, (int)(is3gp ? ContainerFormat.FORMAT_CONTAINER_3GP : ContainerFormat.FORMAT_CONTAINER_MP4));
			string graphFileName = GetGraphFileName();
			// An empty graph file name skips saving the graph.
			if (graphFileName.Length > 0)
			{
				m_graph->SaveGraphFile(graphFileName);
			}
			m_runner = TranscodeRunner.Create(m_graph);
			m_processing = true;
			hr = m_runner->Run();
			// Cleared before the result is checked, so the flag is false after every Run that
			// returns, whether or not it succeeded.
			m_processing = false;
			if (hr < 0)
			{
				throw new BBTException(hr, "Transcoding " + m_file + " failed: " + m_runner->GetLastError());
			}
		}
	}
}

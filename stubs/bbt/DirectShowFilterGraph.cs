// Stand-in for the native DirectShow filter graph: it keeps the graph's filters and settings and turns them into an ffmpeg command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace bbt.directshow
{
	public unsafe struct DirectShowFilterGraph
	{
		private IntPtr m_state;

		public static DirectShowFilterGraph* Create(string sourceFile)
		{
			DirectShowFilterGraph* graph = (DirectShowFilterGraph*)Marshal.AllocHGlobal(sizeof(DirectShowFilterGraph));
			graph->m_state = GCHandle.ToIntPtr(GCHandle.Alloc(new Graph { Source = sourceFile }));
			return graph;
		}

		public static void Destroy(DirectShowFilterGraph* graph)
		{
			GCHandle.FromIntPtr(graph->m_state).Free();
			Marshal.FreeHGlobal((IntPtr)graph);
		}

		internal Graph State
		{
			get { return (Graph)GCHandle.FromIntPtr(m_state).Target; }
		}

		// The MainConcept pipeline: its demultiplexer, decoders, MPEG-4 and AAC encoders and multiplexer from the filter folder.
		public int BuildMainConceptPipeline(string filterPath)
		{
			return State.Build("MainConcept", filterPath);
		}

		// The DirectShow fallback: the source rendered through the system's own splitter and decoders.
		public int RenderSource()
		{
			return State.Build("DirectShow", null);
		}

		public void SetVideoFormat(uint width, uint height, double fps, int bitrate, int resizeMode, int encoder, int profile)
		{
			Graph graph = State;
			graph.Width = width;
			graph.Height = height;
			graph.Fps = fps;
			graph.VideoBitRate = bitrate;
			graph.ResizeMode = resizeMode;
			graph.Encoder = encoder;
			graph.Profile = profile;
		}

		public void SetAudioFormat(int sampleRate, int bitrate)
		{
			State.AudioSampleRate = sampleRate;
			State.AudioBitRate = bitrate;
		}

		// container: 0 MP4, 1 3GP
		public void SetOutput(string outputFile, int container)
		{
			State.Output = outputFile;
			State.Container = container;
		}

		public int SaveGraphFile(string path)
		{
			try
			{
				File.WriteAllLines(path, State.Describe());
				return Tools.S_OK;
			}
			catch (IOException)
			{
				return Tools.E_FAIL;
			}
		}
	}

	internal class Graph
	{
		internal string Source, Output, Pipeline, FilterPath;
		internal int Container, VideoBitRate, ResizeMode, Encoder, Profile, AudioSampleRate, AudioBitRate;
		internal uint Width, Height;
		internal double Fps;

		internal int Build(string pipeline, string filterPath)
		{
			if (!File.Exists(Source))
			{
				return Tools.E_FILE_NOT_FOUND;
			}
			Pipeline = pipeline;
			FilterPath = filterPath;
			return Tools.S_OK;
		}

		internal IEnumerable<string> Describe()
		{
			yield return "Pipeline: " + Pipeline + (FilterPath != null ? " (" + FilterPath + ")" : "");
			yield return "Source: " + Source;
			yield return "Output: " + Output;
			yield return "Command: ffmpeg " + string.Join(" ", Arguments());
		}

		internal List<string> Arguments()
		{
			List<string> arguments = new List<string> { "-nostdin", "-y", "-v", "error", "-nostats", "-progress", "pipe:1", "-i", Source };
			string scale = Scale();
			if (scale != null)
			{
				arguments.AddRange(new[] { "-vf", scale });
			}
			if (Fps > 0)
			{
				arguments.AddRange(new[] { "-r", Fps.ToString(CultureInfo.InvariantCulture) });
			}
			arguments.AddRange(Encoder == 1 ? new[] { "-c:v", "libx264" } : new[] { "-c:v", "mpeg4", "-profile:v", Profile < 4 ? "0" : "15", "-level", (Profile < 4 ? Profile : Profile - 4).ToString() });
			arguments.AddRange(new[] { "-pix_fmt", "yuv420p" });
			if (VideoBitRate > 0)
			{
				arguments.AddRange(new[] { "-b:v", VideoBitRate.ToString() });
			}
			arguments.AddRange(new[] { "-c:a", "aac" });
			if (AudioSampleRate > 0)
			{
				arguments.AddRange(new[] { "-ar", AudioSampleRate.ToString() });
			}
			if (AudioBitRate > 0)
			{
				arguments.AddRange(new[] { "-b:a", AudioBitRate.ToString() });
			}
			arguments.AddRange(new[] { "-f", Container == 1 ? "3gp" : "mp4", Output });
			return arguments;
		}

		// resize modes: 0 scale to fit, 1 stretch, 2 fit with black stripes, 3 fill and crop
		private string Scale()
		{
			if (Width == 0 && Height == 0)
			{
				return null;
			}
			if (Width == 0 || Height == 0)
			{
				return "scale=" + (Width == 0 ? "-2" : Width.ToString()) + ":" + (Height == 0 ? "-2" : Height.ToString());
			}
			string size = Width + ":" + Height;
			switch (ResizeMode)
			{
				case 1: return "scale=" + size;
				case 2: return "scale=" + size + ":force_original_aspect_ratio=decrease,pad=" + size + ":(ow-iw)/2:(oh-ih)/2";
				case 3: return "scale=" + size + ":force_original_aspect_ratio=increase,crop=" + size;
				default: return "scale=" + size + ":force_original_aspect_ratio=decrease,scale=trunc(iw/2)*2:trunc(ih/2)*2";
			}
		}
	}
}

// Stand-in for the native graph engine's source prober and frame grabber: ffprobe reads the source, ffmpeg grabs a frame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using bbt.directshow;

namespace bbt
{
	public unsafe struct GraphRunner
	{
		public uint Width;
		public uint Height;
		public long AvgTimePerFrame;
		public uint VideoBitRate;
		public uint VideoFourCC;
		public uint AudioSampleRate;
		public uint AudioBitRate;
		public _GUID AudioMajorType;
		public _GUID AudioSubType;
		public uint NumberOfStreams;
		public uint SuccessfulStreams;
		public uint MajorBrand;
		public long Duration;
		private IntPtr m_source;

		public static GraphRunner* Create(string sourceFile)
		{
			GraphRunner* runner = (GraphRunner*)Marshal.AllocHGlobal(sizeof(GraphRunner));
			*runner = new GraphRunner();
			runner->m_source = GCHandle.ToIntPtr(GCHandle.Alloc(sourceFile));
			return runner;
		}

		public static void Destroy(GraphRunner* runner)
		{
			GCHandle.FromIntPtr(runner->m_source).Free();
			Marshal.FreeHGlobal((IntPtr)runner);
		}

		private string Source
		{
			get { return (string)GCHandle.FromIntPtr(m_source).Target; }
		}

		// Reads the source's streams; returns an HRESULT.
		public int Probe()
		{
			if (!File.Exists(Source))
			{
				return Tools.E_FILE_NOT_FOUND;
			}
			Dictionary<string, string> values = Tools.Probe(Source);
			if (values == null)
			{
				return Tools.E_FAIL;
			}
			NumberOfStreams = (uint)Tools.Number(values, "format.nb_streams");
			Duration = (long)(Tools.Decimal(values, "format.duration") * Tools.Units);
			string text;
			if (values.TryGetValue("format.tags.major_brand", out text) && text.Length == 4)
			{
				MajorBrand = FourCC(text);
			}
			for (int i = 0; i < NumberOfStreams; i++)
			{
				string stream = "streams.stream." + i + ".";
				if (values.ContainsKey(stream + "codec_name"))
				{
					SuccessfulStreams++;
				}
				values.TryGetValue(stream + "codec_type", out text);
				if (text == "video" && Width == 0)
				{
					Width = (uint)Tools.Number(values, stream + "width");
					Height = (uint)Tools.Number(values, stream + "height");
					VideoBitRate = (uint)Tools.Number(values, stream + "bit_rate");
					VideoFourCC = (uint)Tools.Number(values, stream + "codec_tag");
					string[] rate = values[stream + "avg_frame_rate"].Split('/');
					long numerator = long.Parse(rate[0]), denominator = rate.Length > 1 ? long.Parse(rate[1]) : 1;
					AvgTimePerFrame = numerator > 0 ? (Tools.Units * denominator + numerator / 2) / numerator : 0;
				}
				else if (text == "audio" && AudioSampleRate == 0)
				{
					AudioSampleRate = (uint)Tools.Number(values, stream + "sample_rate");
					AudioBitRate = (uint)Tools.Number(values, stream + "bit_rate");
					AudioMajorType = _GUID.FromFourCC(FourCC("auds"));
					AudioSubType = _GUID.FromFourCC((uint)Tools.Number(values, stream + "codec_tag"));
				}
			}
			return Tools.S_OK;
		}

		// Grabs the frame at the position (100 ns units) scaled to width x height as 24-bit BGR rows of the given stride.
		public int GrabFrame(long position, uint width, uint height, byte* buffer, int stride)
		{
			StringBuilder errors = new StringBuilder();
			MemoryStream frame = new MemoryStream();
			using (Process process = Tools.Start("ffmpeg", new[] { "-nostdin", "-v", "error", "-ss", Tools.Seconds(position), "-i", Source,
				"-frames:v", "1", "-vf", "scale=" + width + ":" + height, "-pix_fmt", "bgr24", "-f", "rawvideo", "pipe:1" }, errors))
			{
				process.StandardOutput.BaseStream.CopyTo(frame);
				process.WaitForExit();
			}
			int row = (int)width * 3;
			if (frame.Length != row * height)
			{
				return Tools.E_FAIL;
			}
			byte[] pixels = frame.GetBuffer();
			for (int y = 0; y < height; y++)
			{
				Marshal.Copy(pixels, y * row, (IntPtr)(buffer + y * stride), row);
			}
			return Tools.S_OK;
		}

		private static uint FourCC(string code)
		{
			return (uint)(code[0] | code[1] << 8 | code[2] << 16 | code[3] << 24);
		}
	}
}

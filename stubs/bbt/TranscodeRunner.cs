// Stand-in for the native graph runner: runs the graph's ffmpeg command and follows its progress.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace bbt.directshow
{
	public unsafe struct TranscodeRunner
	{
		private IntPtr m_state;

		public static TranscodeRunner* Create(DirectShowFilterGraph* graph)
		{
			Run run = new Run { Graph = graph->State };
			System.Collections.Generic.Dictionary<string, string> source = Tools.Probe(run.Graph.Source);
			run.Duration = source == null ? 0 : (long)(Tools.Decimal(source, "format.duration") * Tools.Units);
			TranscodeRunner* runner = (TranscodeRunner*)Marshal.AllocHGlobal(sizeof(TranscodeRunner));
			runner->m_state = GCHandle.ToIntPtr(GCHandle.Alloc(run));
			return runner;
		}

		public static void Destroy(TranscodeRunner* runner)
		{
			GCHandle.FromIntPtr(runner->m_state).Free();
			Marshal.FreeHGlobal((IntPtr)runner);
		}

		private Run State
		{
			get { return (Run)GCHandle.FromIntPtr(m_state).Target; }
		}

		// Runs the graph to its end; returns an HRESULT (E_ABORT when stopped).
		public int Run()
		{
			Run run = State;
			Process process;
			lock (run)
			{
				if (run.Stopped)
				{
					return Tools.E_ABORT;
				}
				run.Process = process = Tools.Start("ffmpeg", run.Graph.Arguments(), run.Errors);
			}
			string line;
			while ((line = process.StandardOutput.ReadLine()) != null)
			{
				long microseconds;
				if (line.StartsWith("out_time_us=") && long.TryParse(line.Substring(12), out microseconds))
				{
					run.Position = microseconds * 10;
				}
			}
			process.WaitForExit();
			if (run.Stopped)
			{
				return Tools.E_ABORT;
			}
			if (process.ExitCode != 0)
			{
				return Tools.E_FAIL;
			}
			run.Position = run.Duration;
			return Tools.S_OK;
		}

		public void Stop()
		{
			Run run = State;
			lock (run)
			{
				run.Stopped = true;
				if (run.Process != null && !run.Process.HasExited)
				{
					run.Process.Kill();
				}
			}
		}

		public long GetDuration()
		{
			return State.Duration;
		}

		public long GetCurrentPosition()
		{
			return State.Position;
		}

		public string GetLastError()
		{
			lock (State.Errors)
			{
				return State.Errors.ToString().Trim();
			}
		}
	}

	internal class Run
	{
		internal Graph Graph;
		internal Process Process;
		internal volatile bool Stopped;
		internal long Duration;
		internal long Position;
		internal StringBuilder Errors = new StringBuilder();
	}
}

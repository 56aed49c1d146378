// Stand-in for the native graph engine: runs Debian's ffmpeg and ffprobe, which do the real work; see stubs/bbt in the README.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace bbt.directshow
{
	internal static class Tools
	{
		internal const int S_OK = 0;
		internal const int E_ABORT = unchecked((int)0x80004004);
		internal const int E_FAIL = unchecked((int)0x80004005);
		internal const int E_FILE_NOT_FOUND = unchecked((int)0x80070002);
		internal const long Units = 10000000; // 100 ns units (REFERENCE_TIME) a second

		internal static Process Start(string program, IEnumerable<string> arguments, StringBuilder errors)
		{
			StringBuilder line = new StringBuilder();
			foreach (string argument in arguments)
			{
				line.Append(line.Length > 0 ? " " : "").Append(Quote(argument));
			}
			Process process = new Process();
			process.StartInfo = new ProcessStartInfo(program, line.ToString())
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (errors) errors.AppendLine(e.Data); };
			process.Start();
			process.BeginErrorReadLine();
			return process;
		}

		internal static Dictionary<string, string> Probe(string file)
		{
			StringBuilder errors = new StringBuilder();
			Dictionary<string, string> values = new Dictionary<string, string>();
			using (Process process = Start("ffprobe", new[] { "-v", "error", "-show_streams", "-show_format", "-of", "flat", file }, errors))
			{
				string line;
				while ((line = process.StandardOutput.ReadLine()) != null)
				{
					int equals = line.IndexOf('=');
					if (equals > 0)
					{
						values[line.Substring(0, equals)] = line.Substring(equals + 1).Trim('"');
					}
				}
				process.WaitForExit();
				return process.ExitCode == 0 ? values : null;
			}
		}

		internal static long Number(Dictionary<string, string> values, string key)
		{
			string text;
			if (values.TryGetValue(key, out text) && text.StartsWith("0x"))
			{
				return long.Parse(text.Substring(2), NumberStyles.HexNumber);
			}
			return (long)Decimal(values, key);
		}

		internal static double Decimal(Dictionary<string, string> values, string key)
		{
			string text;
			double number;
			return values.TryGetValue(key, out text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0;
		}

		internal static string Seconds(long units)
		{
			return ((double)units / Units).ToString("0.000", CultureInfo.InvariantCulture);
		}

		private static string Quote(string argument)
		{
			if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
			{
				return argument;
			}
			return "\"" + argument.Replace("\\\"", "\\\\\"").Replace("\"", "\\\"") + "\"";
		}
	}
}

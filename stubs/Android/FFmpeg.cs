// Stand-in for FFMpeg.Xamarin (the app's bundled ffmpeg): runs Debian's /usr/bin/ffmpeg.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Android.Content;

namespace FFMpeg.Xamarin
{
	public static class FFmpegLibrary
	{
		// Each line of ffmpeg's output, split on CR and LF, goes to onLine, one call at a time.
		public static async Task<bool> Run(Context ctx, string title, string cmd, Func<bool> isStop, Action<string> onLine)
		{
			var info = new ProcessStartInfo("/usr/bin/ffmpeg", "-nostdin " + cmd)
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			using var process = Process.Start(info);
			var gate = new object();
			var stdout = Task.Run(() => ReadLines(process.StandardOutput, gate, onLine));
			var stderr = Task.Run(() => ReadLines(process.StandardError, gate, onLine));
			while (!process.HasExited)
			{
				if (isStop())
				{
					process.Kill(true);
					break;
				}
				await Task.Delay(100);
			}
			await process.WaitForExitAsync();
			await Task.WhenAll(stdout, stderr);
			return process.ExitCode == 0;
		}

		static void ReadLines(StreamReader reader, object gate, Action<string> onLine)
		{
			var line = new StringBuilder();
			int c;
			do
			{
				c = reader.Read();
				if (c >= 0 && c != '\r' && c != '\n')
					line.Append((char)c);
				else if (line.Length > 0)
				{
					lock (gate)
						onLine(line.ToString());
					line.Clear();
				}
			}
			while (c >= 0);
		}
	}
}

using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

// The app keeps static state, as one Android process does, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the web stand-in once, in this process, on a free port, and routes WebRequest and
/// HttpClient through it. Loopback URLs still go direct.
/// </summary>
public static class TestWeb
{
	public static readonly string Folder = Directory.CreateTempSubdirectory("priroza-web").FullName;

	/// <summary>
	/// The phone's home, with its sdcard and the app's Personal folder, is a fresh folder.
	/// </summary>
	[ModuleInitializer]
	internal static void UseFreshHome()
	{
		var home = Directory.CreateTempSubdirectory("priroza-home").FullName;
		Directory.CreateDirectory(Path.Combine(home, "Documents"));
		Environment.SetEnvironmentVariable("HOME", home);
	}

	static TestWeb()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		WebServer.Start(Folder, port);
		var proxy = new WebProxy($"http://127.0.0.1:{port}", true);
		WebRequest.DefaultWebProxy = proxy;
		HttpClient.DefaultProxy = proxy;
	}

	/// <summary>
	/// Writes the file that the server answers for url, and returns its path.
	/// </summary>
	public static string Put(string url, byte[] content)
	{
		var uri = new Uri(url);
		var file = Path.Combine(Folder, uri.Authority) + Uri.UnescapeDataString(uri.AbsolutePath);
		if (file.EndsWith("/")) file += "index.html";
		file += uri.Query;
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, content);
		return file;
	}

	public static string Put(string url, string content)
	{
		return Put(url, System.Text.Encoding.UTF8.GetBytes(content));
	}

	/// <summary>
	/// Serves content at a loopback URL, honouring Range, in 2 KB pieces 100 ms apart, so that a
	/// download of it lasts long enough to be paused. Loopback goes around the proxy, but not
	/// around the phone's network switch. With cut, a ranged answer has no length and ends after at
	/// most cut bytes.
	/// </summary>
	public static string Slow(byte[] content, int cut = int.MaxValue)
	{
		var server = new TcpListener(IPAddress.Loopback, 0);
		server.Start();
		_ = Task.Run(async () =>
		{
			while (true)
			{
				var client = await server.AcceptTcpClientAsync();
				_ = Task.Run(async () =>
				{
					using (client)
					{
						var stream = client.GetStream();
						var request = new StreamReader(stream);
						long from = 0;
						string line;
						while (!string.IsNullOrEmpty(line = await request.ReadLineAsync()))
						{
							var range = Regex.Match(line, @"^Range: bytes=(\d+)-", RegexOptions.IgnoreCase);
							if (range.Success) from = long.Parse(range.Groups[1].Value);
						}
						var status = from > 0 ? $"206 Partial Content\r\nContent-Range: bytes {from}-{content.Length - 1}/{content.Length}" : "200 OK";
						try
						{
							var length = from > 0 && cut < int.MaxValue ? "" : $"Content-Length: {content.Length - from}\r\n";
							await stream.WriteAsync(System.Text.Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\n{length}Connection: close\r\n\r\n"));
							var end = (int)Math.Min(content.Length, from + cut);
							for (var i = (int)from; i < end; i += 2048)
							{
								await stream.WriteAsync(content, i, Math.Min(2048, end - i));
								await Task.Delay(100);
							}
						}
						catch (IOException)
						{
							// The app closed the connection: a pause, or a new range.
						}
					}
				});
			}
		});
		return $"http://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}/";
	}
}

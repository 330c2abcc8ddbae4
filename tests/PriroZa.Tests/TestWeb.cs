using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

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
}

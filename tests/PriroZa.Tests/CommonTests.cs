/*
 * Tests the shared download and remote-reading code against the in-process web server. It covers
 * size lookup, resuming a single-stream download, range checks, string readers stacked as base64,
 * JSON and AES decoders, threaded downloads in four parts that pause and resume, and parsing of
 * YouTube and VK pages into formats. Data gives bytes that don't repeat within a part, TempPath
 * gives each download its own folder, and File fills RemoteFile's callbacks with a progress
 * handler that does nothing and a cancel check that is always false. Each URL is registered with
 * TestWeb.Put before it is fetched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Common.NordeVia;
using Common.Remote;
using Xunit;

public class CommonTests
{
	/// <summary>
	/// Byte i is i*7 mod 251, so the pattern repeats every 251 bytes rather than at powers of two:
	/// byte 251 is 0 again, but byte 256 is 35.
	/// </summary>
	internal static byte[] Data(int size)
	{
		// Not periodic in the part size, so parts joined out of order differ.
		return Enumerable.Range(0, size).Select(i => (byte)(i * 7 % 251)).ToArray();
	}

	static string TempPath()
	{
		// A new temporary folder on each call lets the threaded test check that only the final
		// file is left in it.
		return Path.Combine(Directory.CreateTempSubdirectory("priroza-test").FullName, "file");
	}

	static RemoteFile File(string url, string path, long startByte = 0, long bytesCount = 0)
	{
		return new RemoteFile("test", url, path, (cur, total) => { }, () => false, startByte, bytesCount);
	}

	[Fact]
	public async Task FileSizeComesFromContentLengthAndIsZeroWithoutIt()
	{
		TestWeb.Put("http://media.example/size.bin", Data(1234));
		// The 1234-byte body's Content-Length is the size.
		Assert.Equal(1234, await new RemoteFileSize("http://media.example/size.bin", "test").GetSizeAsync());

		// A chunked answer has no Content-Length; loopback goes around the proxy.
		var server = new TcpListener(IPAddress.Loopback, 0);
		server.Start();
		var requests = 0;
		// Accepts connections without end, reads each request up to its blank line, counts it, and
		// answers with a 3-byte chunked body that has no Content-Length.
		_ = Task.Run(async () =>
		{
			while (true)
			{
				using (var client = await server.AcceptTcpClientAsync())
				{
					var stream = client.GetStream();
					var request = new StreamReader(stream);
					while (await request.ReadLineAsync() != "") { }
					requests++;
					await stream.WriteAsync("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\nConnection: close\r\n\r\n3\r\nabc\r\n0\r\n\r\n"u8.ToArray());
				}
			}
		});
		var size = new RemoteFileSize($"http://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}/", "test");
		Assert.Equal(0, await size.GetSizeAsync());
		// The count shows that GetSizeAsync asks four times before it settles on 0.
		Assert.Equal(4, requests);
		server.Stop();
	}

	[Fact]
	public async Task DownloadResumesFromPartialFile()
	{
		var data = Data(100000);
		TestWeb.Put("http://media.example/resume.bin", data);
		var path = TempPath();
		// Bytes already held are kept, not loaded again.
		System.IO.File.WriteAllBytes(path, new byte[40000]);
		Assert.True((await File("http://media.example/resume.bin", path).DownloadAsync()).Item1);
		// The first 40000 bytes are still zeros, so the download began at the file's current
		// length rather than rewriting it.
		Assert.Equal(new byte[40000].Concat(data.Skip(40000)), System.IO.File.ReadAllBytes(path));

		// A connection closed before the end is resumed, not taken for the whole file.
		var cut = Data(20000);
		var cutPath = TempPath();
		// With cut 8192 each ranged answer stops after 8192 bytes and gives no length. Starting at
		// byte 1 for 19999 bytes needs answers of 8192, 8192 and 3615 bytes, each asked for from
		// where the last one stopped.
		Assert.True((await File(TestWeb.Slow(cut, 8192), cutPath, 1, cut.Length - 1).DownloadAsync()).Item1);
		Assert.Equal(cut.Skip(1), System.IO.File.ReadAllBytes(cutPath));
	}

	[Fact]
	public async Task ByteRangePastTheFileEndIsRefused()
	{
		TestWeb.Put("http://media.example/range.bin", Data(50000));
		var past = await File("http://media.example/range.bin", TempPath(), 49800, 500).DownloadAsync();
		// 500 bytes from 49800 would end at 50300, past the 50000-byte file, so the download
		// returns false with the message "false file range".
		Assert.Equal(Tuple.Create(false, "false file range"), past);
	}

	[Fact]
	public async Task ReadsJsonFromBase64AndRejectsJsonNull()
	{
		TestWeb.Put("http://app.example/data", Convert.ToBase64String("{\"a\":1}"u8.ToArray()));
		TestWeb.Put("http://app.example/null", Convert.ToBase64String("null"u8.ToArray()));
		// Each reader chain is an HTTP GET, then a base64 decode, then JSON deserialization, with
		// the inner reader feeding the outer one.
		JsonObjectRemoteReader<Dictionary<string, int>> Reader(string url) =>
			new(new Base64EncodedStringReader(new HttpGetStringReader(url, "test", () => false)));

		Assert.Equal(1, (await Reader("http://app.example/data").ReadAsync())["a"]);
		// A JSON null body must throw rather than give back a null dictionary.
		await Assert.ThrowsAnyAsync<Exception>(() => Reader("http://app.example/null").ReadAsync());
	}

	[Fact]
	public async Task ReadsAesHex()
	{
		var key = "0123456789abcdef";
		using (var aes = Aes.Create())
		{
			aes.Key = System.Text.Encoding.UTF8.GetBytes(key);
			var iv = RandomNumberGenerator.GetBytes(16);
			// The served body is the hex of the 16-byte IV followed by the CBC ciphertext with
			// PKCS7 padding, under the UTF-8 bytes of the 16-character key. This is the layout
			// that AESEncodedHEXStringReader has to read.
			var cipher = aes.EncryptCbc("secret text"u8, iv, PaddingMode.PKCS7);
			TestWeb.Put("http://app.example/aes", Convert.ToHexString(iv.Concat(cipher).ToArray()));
		}
		var reader = new AESEncodedHEXStringReader(new HttpGetStringReader("http://app.example/aes", "test", () => false), key);
		Assert.Equal("secret text", await reader.ReadAsync());
	}

	[Fact]
	public async Task ThreadedDownloadJoinsPartsInOrder()
	{
		// Three bytes past 4 MiB, so the length doesn't split evenly into parts.
		var data = Data(4 * 1024 * 1024 + 3);
		TestWeb.Put("http://media.example/threaded.bin", data);
		var path = TempPath();
		long last = 0;
		var file = new RemoteFileThreaded("u1", "test", "http://media.example/threaded.bin", path, (cur, total) => last = cur, () => false);
		Assert.True(await file.DownloadAsync());
		Assert.Equal(data, System.IO.File.ReadAllBytes(path));
		// The last progress report is the full length.
		Assert.Equal(data.Length, last);
		// Only the joined file is left, so no part files stay behind in the folder.
		Assert.Equal(new[] { "file" }, Directory.GetFiles(Path.GetDirectoryName(path)).Select(Path.GetFileName));
	}

	[Fact]
	public async Task ThreadedDownloadResumesPausedParts()
	{
		var size = 4 * 1024 * 1024;
		var before = Data(size);
		TestWeb.Put("http://media.example/paused.bin", before);
		var path = TempPath();
		long loaded = 0;
		// The cancel check turns true as soon as any progress is reported, so this download stops
		// early.
		var paused = new RemoteFileThreaded("u2", "test", "http://media.example/paused.bin", path, (cur, total) => loaded = cur, () => loaded > 0);
		Assert.False(await paused.DownloadAsync());
		// A paused download leaves no joined file at the target path.
		Assert.False(System.IO.File.Exists(path));
		Assert.InRange(loaded, 1, size - 1);

		// The file changes, so that each of the four parts is the bytes kept from before the
		// pause, then the new bytes from where they stopped.
		var after = before.Select(b => (byte)~b).ToArray();
		TestWeb.Put("http://media.example/paused.bin", after);
		// The same uid and path let this second download take up the parts that the first one
		// kept.
		var resumed = new RemoteFileThreaded("u2", "test", "http://media.example/paused.bin", path, (cur, total) => { }, () => false);
		Assert.True(await resumed.DownloadAsync());
		var bytes = System.IO.File.ReadAllBytes(path);
		var part = size / 4;
		var kept = 0;
		for (var start = 0; start < size; start += part)
		{
			// Counts the leading bytes in each quarter that still match the old content. Since
			// each new byte is the complement of the old one, the two never match, so the count
			// ends exactly where the kept bytes stop.
			var partKept = Enumerable.Range(start, part).TakeWhile(i => bytes[i] == before[i]).Count();
			Assert.Equal(after.Skip(start + partKept).Take(part - partKept), bytes.Skip(start + partKept).Take(part - partKept));
			kept += partKept;
		}
		// The bytes kept across all four parts add up to the last progress value reported before
		// the pause.
		Assert.Equal(loaded, kept);
	}

	[Fact]
	public async Task YoutubePageGivesVideoVideoOnlyAndAudioFormats()
	{
		// The page holds one muxed format and two adaptive ones, a 1080p webm video and an audio
		// track that gives only a bitrate.
		TestWeb.Put("http://www.youtube.com/watch?v=t1", @"<script>var ytInitialPlayerResponse = {""videoDetails"":{""title"":""Song""},""streamingData"":{
			""formats"":[{""url"":""http://media.example/360.mp4"",""mimeType"":""video/mp4; codecs=\""avc1, mp4a\"""",""qualityLabel"":""360p""}],
			""adaptiveFormats"":[{""url"":""http://media.example/1080.webm"",""mimeType"":""video/webm"",""qualityLabel"":""1080p""},
			{""url"":""http://media.example/a.m4a"",""mimeType"":""audio/mp4; codecs=\""mp4a\"""",""bitrate"":128000}]}};var x = {};</script>");
		var link = await YoutubeVideoLink.ReadAsync("http://www.youtube.com/watch?v=t1", () => false);

		// Each line reads container, resolution, NoAudio and IsVideo. The container is the mime
		// subtype, the muxed 360p mp4 has audio, and the adaptive webm is marked as having none.
		Assert.Equal(new[] { "mp4 360p False True", "webm 1080p True True" }, link.VideoFormats.Select(Describe));
		// A bitrate of 128000 is shown as "128 kbps" in the resolution slot, and audio/mp4 becomes
		// m4a.
		Assert.Equal(new[] { "m4a 128 kbps False False" }, link.AudioFormats.Select(Describe));
	}

	[Fact]
	public async Task VKPageGivesItsMp4Sources()
	{
		TestWeb.Put("http://vk.com/video-1_2", @"<html><head><meta property=""og:title"" content=""Cats &amp; dogs""><meta property=""og:image"" content=""http://img.example/v.jpg""></head>
			<video poster=""http://img.example/p.jpg""><source src=""http://media.example/v.480.mp4?a=1&amp;b=2"" type=""video/mp4""><source src=""http://media.example/v.720.mp4"" type=""video/mp4""></video></html>");
		var link = await VKVideoLink.ReadAsync("http://vk.com/video-1_2", () => false);

		// The &amp; entity in og:title is decoded, and og:image is taken over the video's poster.
		Assert.Equal(("Cats & dogs", "http://img.example/v.jpg"), (link.Title, link.ThumbnailURL));
		// The page gives no label, so 480p and 720p can only come from the numbers in the source
		// URLs.
		Assert.Equal(new[] { "mp4 480p False True", "mp4 720p False True" }, link.VideoFormats.Select(Describe));
		Assert.Equal("http://media.example/v.480.mp4?a=1&b=2", link.VideoFormats.First().Url);
		Assert.Empty(link.AudioFormats);
	}

	[Fact]
	public async Task PageWithoutFormatsIsInvalid()
	{
		TestWeb.Put("http://www.youtube.com/watch?v=none", "<title>Nothing</title>");
		var youtube = await YoutubeVideoLink.ReadAsync("http://www.youtube.com/watch?v=none", () => false);
		// A page with no formats is Invalid and not Valid.
		Assert.True(youtube.Invalid && !youtube.Valid);
	}

	static string Describe(IMediaFileFormat f)
	{
		return $"{f.ContainerFormat} {f.VideoResolution} {f.NoAudio} {f.IsVideo}";
	}
}

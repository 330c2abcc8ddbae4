/*
 * Drives the whole app through Phone, which takes text commands such as open, tap, type, wait and
 * back and returns the screens as text for the assertions. The static constructor uses ffmpeg to
 * make two-second media and registers them and the watch pages with TestWeb before any test runs.
 * Watch lists a muxed 360p file, a video-only 480p file and an m4a track, while SlowWatch points
 * at TestWeb's slow server. Until repeats "wait 1" so that background downloads get time, Download
 * and StartSlow chain the sheet taps, and results are checked on screen and through
 * DownloadsActivity.MediaFiles.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Device;
using PriroZa;
using Xunit;

/// <summary>
/// Each job run on the phone stand-in, with the web stand-in serving pages and media made by
/// ffmpeg, and read off the screen.
/// </summary>
public class JobTests
{
	const string Watch = "http://m.youtube.com/watch?v=abc";
	/// <summary>
	/// A second watch page whose one format is the slowly served SlowData.
	/// </summary>
	const string SlowWatch = "http://m.youtube.com/watch?v=slow";
	// Bytes that differ along the file, so that a part resumed at a wrong place differs.
	static readonly byte[] SlowData = CommonTests.Data(1024 * 1024 + 3);

	static JobTests()
	{
		var dir = Directory.CreateTempSubdirectory("priroza-media").FullName;
		// Runs ffmpeg with the given arguments and the output path, overwriting with -y, waits for
		// it to exit and returns that path.
		string Make(string name, string args)
		{
			var p = Process.Start(new ProcessStartInfo("ffmpeg", $"-v error -y {args} \"{Path.Combine(dir, name)}\"") { RedirectStandardError = true });
			p.WaitForExit();
			return Path.Combine(dir, name);
		}
		// A 160x120 test pattern at 10 frames a second and a sine tone, both lasting two seconds.
		const string video = "-f lavfi -i testsrc=duration=2:size=160x120:rate=10";
		const string audio = "-f lavfi -i sine=duration=2";
		// -shortest ends the muxed file when its shorter stream ends.
		TestWeb.Put("http://media.example/muxed.mp4", File.ReadAllBytes(Make("muxed.mp4", $"{video} {audio} -c:v libx264 -c:a aac -shortest")));
		TestWeb.Put("http://media.example/video.mp4", File.ReadAllBytes(Make("video.mp4", $"{video} -c:v libx264")));
		TestWeb.Put("http://media.example/audio.m4a", File.ReadAllBytes(Make("audio.m4a", $"{audio} -c:a aac")));
		TestWeb.Put("http://media.example/song.mp3", File.ReadAllBytes(Make("song.mp3", audio)));
		// A single frame, so the bottom sheet's thumbnail is 160x120.
		TestWeb.Put("http://img.example/thumb.png", File.ReadAllBytes(Make("thumb.png", $"{video} -frames:v 1")));
		TestWeb.Put(Watch, "<script>var ytInitialPlayerResponse = {\"videoDetails\":{\"title\":\"Clip\",\"author\":\"Me\",\"lengthSeconds\":\"2\",\"thumbnail\":{\"thumbnails\":[{\"url\":\"http://img.example/thumb.png\"}]}},"
			+ "\"streamingData\":{\"formats\":[{\"url\":\"http://media.example/muxed.mp4\",\"mimeType\":\"video/mp4\",\"qualityLabel\":\"360p\"}],"
			+ "\"adaptiveFormats\":[{\"url\":\"http://media.example/video.mp4\",\"mimeType\":\"video/mp4\",\"qualityLabel\":\"480p\"},{\"url\":\"http://media.example/audio.m4a\",\"mimeType\":\"audio/mp4\",\"bitrate\":128000}]}};</script>");
		TestWeb.Put("http://m.vk.com/video-1_2", "<title>Empty</title>");
		// Slow returns a root URL and its server ignores the path, so the appended slow.mp4 only
		// gives the URL a file name.
		TestWeb.Put(SlowWatch, "<script>var ytInitialPlayerResponse = {\"videoDetails\":{\"title\":\"Slow\",\"thumbnail\":{\"thumbnails\":[{\"url\":\"http://img.example/thumb.png\"}]}},\"streamingData\":{\"formats\":[{\"url\":\"" + TestWeb.Slow(SlowData)
			+ "slow.mp4\",\"mimeType\":\"video/mp4\",\"qualityLabel\":\"360p\"}]}};</script>");
	}

	static string Run(Phone phone, params string[] commands)
	{
		// Messages and what was opened show on one screen only, so the screens are kept together.
		return string.Concat(commands.Select(phone.Run));
	}

	/// <summary>
	/// Runs the commands, then waits up to 30 s until the screens show the text, as a person would on a slow phone.
	/// </summary>
	static string Until(Phone phone, string text, params string[] commands)
	{
		var screens = Run(phone, commands);
		// Stops when the text shows or after 30 more waits. Running out of waits doesn't fail
		// here; the caller's assertion does.
		for (var i = 0; i < 30 && !screens.Contains(text); i++)
			screens += phone.Run("wait 1");
		return screens;
	}

	static string Download(Phone phone, string format, string done = "Загрузка завершена: Clip")
	{
		// The first call opens the page and waits for the format sheet. The second picks the
		// format, taps fab again to start the download and waits for the finishing text.
		Until(phone, "== BottomSheetDialog", "open " + Watch, "tap fab");
		return Until(phone, done, "tap " + format, "tap fab");
	}

	/// <summary>
	/// Starts a download of the slowly served file and shows its running row.
	/// </summary>
	static void StartSlow(Phone phone)
	{
		Until(phone, "== BottomSheetDialog", "open " + SlowWatch, "tap fab");
		// A pause_button shows only on a running row of the downloads screen.
		Until(phone, "pause_button", "tap fab", "tap downloadsButton");
	}

	static string Progress(string screens)
	{
		// Takes the last ProgressBar value shown, so the latest state wins. Callers compare it
		// with "0/" plus the length, so it reads as loaded/total.
		return Regex.Matches(screens, @"progress ProgressBar (\S+)").Last().Groups[1].Value;
	}

	static void AssertSlowFileIsWhole()
	{
		// Byte-for-byte equality with SlowData shows that any resume started at the right offset.
		Assert.Equal(SlowData, File.ReadAllBytes(DownloadsActivity.MediaFiles.VideoMediaFiles.First().LocalFilePath));
	}

	[Fact]
	public void BrowsingOpensSectionsSearchesAndGoesBack()
	{
		var phone = new Phone();
		Assert.Contains("webView WebView https://m.vk.com/video ", Run(phone, "tap vkVideoButton"));
		// Text that isn't a link becomes a VK video search, while a watch link typed in is opened
		// directly.
		Assert.Contains("https://m.vk.com/video?q=cats", Run(phone, "type searchText cats", "tap GoToSearchButton"));
		Assert.Contains("WebView " + Watch, Run(phone, "type searchText " + Watch, "tap GoToSearchButton"));
		Assert.Contains("https://m.vk.com/video?q=cats", Run(phone, "back"));
		// Sharing a link that isn't a video leaves the current page, and sharing a watch link
		// opens it.
		Assert.Contains("https://m.vk.com/video?q=cats", Run(phone, "share http://example.com/page"));
		Assert.Contains("WebView " + Watch, Run(phone, "share " + Watch));
	}

	[Fact]
	public void FabShowsOnlyOnVideoPages()
	{
		var phone = new Phone();
		Assert.Contains("fab FloatingActionButton", Run(phone, "open " + Watch));
		Assert.DoesNotContain("fab FloatingActionButton", Run(phone, "open http://m.youtube.com/feed"));
	}

	[Fact]
	public void FormatsAreListedWithSizesAndPickingMovesTheCheck()
	{
		var phone = new Phone();
		var sheet = Until(phone, "== BottomSheetDialog", "open " + Watch, "tap fab");
		Assert.Contains("title TextView \"Clip\"", sheet);
		Assert.Contains("image ImageView bitmap 160x120", sheet);
		Assert.Contains("\"128 kbps\"", sheet);
		// The 360p row is checked by default: the check mark sits two lines above its label,
		// followed by its size in КБ.
		Assert.Matches("checked_white.*\\s+.*\\s+.*\"360p\"\\s+total_size TextView \"[0-9.]+ КБ\"", sheet);
		// Tapping 480p moves the check mark to that row.
		Assert.Matches("checked_white.*\\s+.*\\s+.*\"480p\"", Run(phone, "tap 480p"));
		// The VK page has no formats, so fab gives a snackbar instead of a sheet.
		Assert.Contains("snackbar", Until(phone, "snackbar", "back", "open http://m.vk.com/video-1_2", "tap fab"));
	}

	[Fact]
	public void MuxedAndVideoOnlyFormatsEndAsOnePlayableFile()
	{
		var phone = new Phone();
		var folder = new PriroZa.Helpers.DownloadPath().Value;
		// Files from earlier tests are subtracted, so only this test's two downloads are counted.
		var before = Directory.GetFiles(folder);
		Assert.Contains("Загрузка завершена: Clip", Download(phone, "360p"));
		Assert.Contains("notification 2: Загрузка завершена: Clip", Download(phone, "480p", "notification 2: Загрузка завершена"));
		var files = Directory.GetFiles(folder).Except(before).ToList();
		Assert.Equal(2, files.Count);
		foreach (var file in files)
		{
			var probe = Process.Start(new ProcessStartInfo("ffprobe", $"-v error -show_entries stream=codec_type -of csv=p=0 \"{file}\"") { RedirectStandardOutput = true });
			// Each file has one video stream and then one audio stream, so the video-only 480p
			// file ended up joined with the separate audio track.
			Assert.Equal("video\naudio\n", probe.StandardOutput.ReadToEnd());
		}
	}

	[Fact]
	public void MissingMediaEndsAsAFailedDownload()
	{
		// gone.mp4 is never registered, so the media request fails.
		TestWeb.Put("http://m.youtube.com/watch?v=gone", "<script>var ytInitialPlayerResponse = {\"videoDetails\":{\"title\":\"Gone\"},\"streamingData\":{\"formats\":[{\"url\":\"http://media.example/gone.mp4\",\"mimeType\":\"video/mp4\",\"qualityLabel\":\"360p\"}]}};</script>");
		var phone = new Phone();
		Until(phone, "== BottomSheetDialog", "open http://m.youtube.com/watch?v=gone", "tap fab");
		var rows = Until(phone, "Не удалось загрузить файл", "tap fab", "tap downloadsButton");
		// Searching from the "Gone" title ties the failure text to that file's row.
		Assert.Contains("failed_media_info_text TextView \"Не удалось загрузить файл\"", rows.Substring(rows.IndexOf("\"Gone\"")));
	}

	[Fact]
	public void PausedDownloadContinuesWhereItStopped()
	{
		var phone = new Phone();
		StartSlow(phone);
		var paused = Progress(Until(phone, "Приостановлено", "tap pause_button", "wait 1"));
		// The progress stays the same over two seconds of waiting and isn't zero, so the pause
		// held what was already loaded.
		Assert.Equal(paused, Progress(Run(phone, "wait 2")));
		Assert.NotEqual("0/" + SlowData.Length, paused);
		Assert.Contains("Загрузка завершена: Slow", Until(phone, "Загрузка завершена: Slow", "tap continue_button"));
		AssertSlowFileIsWhole();
	}

	[Fact]
	public void DownloadWaitsForTheNetworkAndThenGoesOn()
	{
		var phone = new Phone();
		StartSlow(phone);
		// The switch cuts the slow loopback server too, so the row shows the waiting-for-network
		// text.
		Assert.Contains("Ожидание сети", Until(phone, "Ожидание сети", "network off"));
		Assert.Contains("Загрузка завершена: Slow", Until(phone, "Загрузка завершена: Slow", "network on"));
		AssertSlowFileIsWhole();
		// The first notification opens the downloads screen.
		Assert.Contains("== DownloadsActivity", Run(phone, "back", "notification 1"));
	}

	[Fact]
	public void VkTrackFromThePageDownloadsAsAudio()
	{
		var phone = new Phone();
		// The js command calls the page interface's downloadVKMusicMp3 with a thumbnail, title,
		// mp3 URL and duration, and the track then shows in the Аудио tab.
		Assert.Contains("title TextView \"Song\"", Until(phone, "title TextView \"Song\"",
			"js JSInterface downloadVKMusicMp3 http://img.example/thumb.png Song http://media.example/song.mp3 0:02", "tap downloadsButton", "tap Аудио"));
	}

	[Fact]
	public void DownloadsScreenDeletesBySwipeAndAfterConfirmation()
	{
		var phone = new Phone();
		Download(phone, "360p");
		StartSlow(phone);
		Until(phone, "Приостановлено", "tap pause_button");
		var paused = DownloadsActivity.MediaFiles.DownloadableMediaFiles.First().LocalFilePath;
		// Matches the path and any name that starts with it, so part and temporary files count
		// too.
		string[] FilesLeft(string path) => Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileName(path) + "*");
		Assert.NotEmpty(FilesLeft(paused));
		// Swiping the first row removes the paused download and every file it had started.
		Assert.DoesNotContain("\"Slow\"", Run(phone, "swipe downloads 1"));
		Assert.Empty(FilesLeft(paused));

		var finished = DownloadsActivity.MediaFiles.VideoMediaFiles.Select(f => f.LocalFilePath).ToList();
		Assert.NotEmpty(finished);
		Assert.Contains("AlertDialog", Run(phone, "tap Видео", "menu action_downloads_delete_all"));
		// "Delete all" first asks in an AlertDialog, and only Да clears the rows and their files.
		Assert.DoesNotContain("title TextView", Run(phone, "tap Да"));
		Assert.Empty(finished.SelectMany(FilesLeft));
	}

	[Fact]
	public void PlayerPlaysAndHandsOnToAnotherPlayer()
	{
		var phone = new Phone();
		Download(phone, "360p");
		Assert.Contains("== VideoPlayerActivity", Run(phone, "tap downloadsButton", "tap Видео", "tap Clip"));
		// Flinging up on the player leaves it for the downloads screen and hands the file to the
		// system chooser.
		var chooser = Run(phone, "fling 0 -300 100");
		Assert.Contains("== DownloadsActivity", chooser);
		Assert.Contains("opened by the system: chooser", chooser);
	}

	[Fact]
	public void NewerVersionFromTheServerDownloadsAndOpensTheInstaller()
	{
		TestWeb.Put("http://appserver.example/setup.apk", new byte[300000]);
		// Put returns the sync file's path, and finally deletes it so that later phones aren't
		// offered a new version.
		var sync = TestWeb.Put(AppSettingsManager.SyncUrl, "{\"NewVersion\":{\"VersionCode\":98,\"Description\":\"Faster\",\"WhatsNew\":[],\"Link\":\"http://appserver.example/missing.apk\"}}");
		try
		{
			// An installer that can't be had closes the screen with a message.
			var phone = new Phone();
			Until(phone, "\"Faster\"", "wait 1");
			// missing.apk isn't registered, so the download fails with a toast and the app returns
			// to MainActivity.
			var failed = Until(phone, "toast: Не удалось загрузить файл", "tap downloadButton");
			Assert.Contains("toast: Не удалось загрузить файл", failed);
			Assert.StartsWith("== MainActivity", Run(phone, "screen"));

			TestWeb.Put(AppSettingsManager.SyncUrl, "{\"NewVersion\":{\"VersionCode\":99,\"VersionText\":\"2.0\",\"Description\":\"Faster\",\"WhatsNew\":[\"Tabs\"],\"Link\":\"http://appserver.example/setup.apk\"}}");
			phone = new Phone();
			var screen = Until(phone, "\"Faster\"", "wait 1");
			Assert.Contains("== NewVersionActivity", screen);
			Assert.Contains("\"Tabs\"", screen);
			Assert.Contains("\"Faster\"", screen);
			// A finished download is handed to the system with the Android package type.
			Assert.Contains("application/vnd.android.package-archive", Until(phone, "application/vnd.android.package-archive", "tap downloadButton"));
		}
		finally
		{
			File.Delete(sync);
		}
	}

	[Fact]
	public void HouseAdShowsOverSearchAndOpensItsTarget()
	{
		TestWeb.Put("http://adserver.example/nordevia-en-test-sync-2-0", "{\"Target\":\"http://shop.example/\",\"LandscapeImg\":\"http://img.example/thumb.png\",\"PortraitImg\":\"http://img.example/thumb.png\"}");
		// Clears MyAdvert's static settings field and deletes its saved file, so the ad state
		// starts fresh in this process.
		typeof(MyAdvert).GetField("settings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		File.Delete(new MyAdvert(null, "").MyAdvertFilePath);
		var phone = new Phone();
		Assert.Contains("== PopupWindow", Until(phone, "== PopupWindow", "wait 1"));
		Assert.Contains("opened by the system: VIEW http://shop.example/", Run(phone, "tap image"));
		// After the ad has shown once, the saved ad file holds a DailyCounter of 1.
		Assert.Contains("\"DailyCounter\":1", File.ReadAllText(new MyAdvert(null, "").MyAdvertFilePath));
	}
}

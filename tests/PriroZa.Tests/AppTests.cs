/*
 * Tests the app's media-file model: how a file's local path is built from its title, how
 * AndroidMediaFiles sorts files into the downloadable, video and audio tabs and raises events as
 * their states change, how the list comes back after a reload, and which links the YouTube and VK
 * URL classes accept. NewFile gives every file the same watch URL and a total of 1000 bytes, so
 * the byte counts below are read against that total. The reload test makes no save call, so it
 * relies on Add and state changes writing the list to disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common.NordeVia;
using PriroZa;
using PriroZa.Helpers;
using PriroZa.Implementation;
using PriroZa.Interfaces;
using Xunit;

/// <summary>
/// The app's own classes. The download list is kept in the Personal folder ($HOME).
/// </summary>
public class AppTests
{
	/// <summary>
	/// A video gets container MP4 at 720p and an audio file gets m4a with no resolution. Passing
	/// audioUrl attaches a second m4a format as the audio track and sets the main format's fourth
	/// flag.
	/// </summary>
	static AndroidMediaFile NewFile(string title, bool isVideo = true, string audioUrl = null)
	{
		var format = new MediaFileFormat("http://media.example/" + title, isVideo ? "MP4" : "m4a", isVideo ? "720p" : "", audioUrl != null, isVideo);
		var audio = audioUrl == null ? null : new MediaFileFormat(audioUrl, "m4a", "", false, false);
		return new AndroidMediaFile("http://m.youtube.com/watch?v=abc", title, "http://img.example/t.jpg", format, audio, 1000);
	}

	[Fact]
	public void FileIsNamedFromTitleAndContainerInTheDownloadFolder()
	{
		var mf = NewFile("a/b: c?");
		// Each of / : ? becomes an underscore while the space stays, and the extension is the
		// container in lower case, so "a/b: c?" gives a_b_ c_.mp4 in the DownloadPath folder.
		Assert.Equal(Path.Combine(new DownloadPath().Value, "a_b_ c_.mp4"), mf.LocalFilePath);
	}

	[Fact]
	public void TabsListUnfinishedFilesThenFinishedVideoOrAudio()
	{
		var files = new AndroidMediaFiles();
		var video = NewFile("video");
		var audio = NewFile("audio", false);
		var counts = 0;
		var changes = new List<string>();
		files.MediaFilesCountChanged += _ => counts++;
		files.MediaFileChanged += (_, property) => changes.Add(property);

		files.Add(video);
		files.Add(audio);
		// Unfinished files are listed newest first: audio was added after video, so it comes
		// first.
		Assert.Equal(new IMediaFile[] { audio, video }, files.DownloadableMediaFiles);
		Assert.Empty(files.VideoMediaFiles);
		Assert.Empty(files.AudioMediaFiles);

		video.Start();
		video.DownloadedBytes = 500;
		video.Finish();
		audio.Finish();
		// Finishing moves a file off the downloadable tab and onto the tab that its video flag
		// picks.
		Assert.Empty(files.DownloadableMediaFiles);
		Assert.Equal(new IMediaFile[] { video }, files.VideoMediaFiles);
		Assert.Equal(new IMediaFile[] { audio }, files.AudioMediaFiles);
		Assert.Same(video, files.GetByUid(video.Uid));

		// Two adds and two finishes change the tabs.
		Assert.Equal(4, counts);
		// Events follow the calls in order: Start raises State, setting the byte count raises
		// DownloadedBytes, and each Finish raises State.
		Assert.Equal(new[] { "State", "DownloadedBytes", "State", "State" }, changes);
	}

	[Fact]
	public async Task ListIsKeptAsJsonAndARunningDownloadComesBackPaused()
	{
		var files = new AndroidMediaFiles();
		var running = NewFile("running", audioUrl: "http://media.example/audio");
		var done = NewFile("done", false);
		files.Add(running);
		files.Add(done);
		running.Start();
		running.DownloadedBytes = 300;
		done.Finish();

		var loaded = new AndroidMediaFiles();
		// The new instance reads what the first one stored, although no explicit save was called.
		await loaded.LoadAsync(null);
		var again = (AndroidMediaFile)loaded.GetByUid(running.Uid);
		// A file stored while it was running comes back paused, and it keeps its bytes so far, its
		// total and its audio track.
		Assert.True(again.Paused);
		Assert.Equal((running.Title, running.LocalFilePath, running.AudioTrackURL, running.AudioTrackContainerFormat, 300L, 1000L),
			(again.Title, again.LocalFilePath, again.AudioTrackURL, again.AudioTrackContainerFormat, again.DownloadedBytes, again.TotalBytes));
		Assert.Equal(new[] { done.Uid }, loaded.AudioMediaFiles.Select(f => f.Uid));

		// Loaded files report their changes.
		var changed = "";
		loaded.MediaFileChanged += (_, property) => changed = property;
		// Handlers are hooked onto reloaded files as well, so Wait on one of them raises State
		// through the list.
		again.Wait();
		Assert.Equal("State", changed);
	}

	[Theory]
	[InlineData("https://m.youtube.com/watch?v=dQw4w9WgXcQ", true, false)]
	[InlineData("https://youtu.be/dQw4w9WgXcQ", true, false)]
	[InlineData("https://youtube.com/shorts/dQw4w9WgXcQ", true, false)]
	[InlineData("https://m.vk.com/video-123_456", false, true)]
	[InlineData("http://vk.com/video?z=video-1_2%2Fpl_cat", false, true)]
	[InlineData("https://example.com/watch?v=dQw4w9WgXcQ", false, false)]
	[InlineData(null, false, false)]
	public void VideoUrlsAreRecognisedAndOthersRefused(string url, bool youtube, bool vk)
	{
		// The host and path decide: m.youtube.com/watch, youtu.be and youtube.com/shorts pass for
		// YouTube, and vk.com video paths with or without m. pass for VK. The same query on
		// another host passes neither, and null is refused without throwing.
		Assert.Equal(youtube, new YoutubeVideoURL(url).Valid);
		Assert.Equal(vk, new VKVideoURL(url).Valid);
	}
}

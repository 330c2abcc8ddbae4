namespace PriroZa
{
	/// <summary>
	/// What the app keeps across starts, saved by AppSettingsManager.
	/// </summary>
	class AppSettings
	{
		public DownloadedInstallInfo LastDownloadedInstaller { get; set; }

		public class DownloadedInstallInfo
		{
			public int VersionCode { get; set; }
			public string FilePath { get; set; }
			public long TotalSize { get; set; }
		}
	}
}

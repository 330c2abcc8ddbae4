/*
 * Keeps the app settings in appsettings.json in the personal folder. They are read once on first
 * use and the whole file is rewritten each time the installer record is set. SyncAsync separately
 * loads the server's sync JSON into a static field.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Common.Remote;
using Newtonsoft.Json;

namespace PriroZa
{
	static class AppSettingsManager
	{
		public static string SyncUrl = "http://appserver.example/nordevia/sync.json";

		/// <summary>
		/// Null until SyncAsync has read it.
		/// </summary>
		public static AppServerSyncData AppServerSyncData;

		static AppSettings settings;

		static string SettingsFilePath => Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "appsettings.json");

		static AppSettings Settings
		{
			get
			{
				if (settings == null)
				{
					// A missing file gives empty settings; either way the result is cached for the
					// rest of the process.
					settings = File.Exists(SettingsFilePath)
						? JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(SettingsFilePath))
						: new AppSettings();
				}
				return settings;
			}
		}

		public static AppSettings.DownloadedInstallInfo LastDownloadedInstaller
		{
			get => Settings.LastDownloadedInstaller;
			set
			{
				Settings.LastDownloadedInstaller = value;
				File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(settings));
			}
		}

		public static async Task SyncAsync()
		{
			// The stop check always returns false, so the read is never stopped; if it throws, the
			// previous value stays and the exception reaches the caller.
			AppServerSyncData = await new JsonObjectRemoteReader<AppServerSyncData>(
				new HttpGetStringReader(SyncUrl, Common.NordeVia.Consts.BackendUserAgent, () => false, false)).ReadAsync();
		}
	}
}

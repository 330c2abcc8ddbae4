/*
 * Holds app-wide constants: the IDs of three notification channels, and three distinct request
 * codes that let OnActivityResult tell which launched activity returned.
 */
namespace PriroZa
{
	class Consts
	{
		public Consts()
		{
		}

		public static string NotificationsChannelDownloadReadyID = "PriroZa_NotificationsChannelDownloadReadyID";
		public static string NotificationsChannelDownloadServiceID = "PriroZa_NotificationsChannelDownloadServiceID";
		public static string NotificationsChannelBackgroundPlayerServiceID = "PriroZa_NotificationsChannelBackgroundPlayerServiceID";

		public static int VideoPlayerActivityRequestCode = 1000;
		public static int SelectDownloadPathActivityRequestCode = 1001;
		public static int RequestPermissionsActivityRequestCode = 1002;
	}
}

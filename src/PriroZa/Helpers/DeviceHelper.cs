using Android.Content;
using Android.OS;

namespace PriroZa.Helpers
{
	class DeviceHelper
	{
		Context context;

		public DeviceHelper(Context context)
		{
			this.context = context;
		}

		/// <summary>
		/// In idle (Doze) mode the device gives apps no network.
		/// </summary>
		public bool IsIdleMode => ((PowerManager)context.GetSystemService(Context.PowerService)).IsDeviceIdleMode;
	}
}

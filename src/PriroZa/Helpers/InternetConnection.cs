using Android.Content;
using Android.Net;

namespace PriroZa.Helpers
{
	class InternetConnection
	{
		Context context;

		public InternetConnection(Context context)
		{
			this.context = context;
		}

		public bool IsConnected
		{
			get
			{
				var manager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
				// There is no active network when every connection is off.
				var network = manager.ActiveNetworkInfo;
				return network != null && network.IsConnected;
			}
		}
	}
}

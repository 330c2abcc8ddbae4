using Android.Gms.Ads;
using Android.Views;

namespace PriroZa.Helpers
{
	/// <summary>
	/// Shows the banner only while it holds an ad.
	/// </summary>
	class BannerAdListener : AdListener
	{
		AdView adView;

		public BannerAdListener(AdView adView)
		{
			this.adView = adView;
		}

		public override void OnAdLoaded()
		{
			adView.Visibility = ViewStates.Visible;
		}

		public override void OnAdFailedToLoad(int errorCode)
		{
			adView.Visibility = ViewStates.Gone;
		}
	}
}

// Stand-in for Google Mobile Ads (Xamarin.GooglePlayServices.Ads): there is never an ad, so every load fails with code 3 (no fill).
using System;
using Android.Content;
using Android.Views;

namespace Android.Gms.Ads
{
	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize();
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() => new AdRequest();
		}
	}

	public class AdListener : Java.Lang.Object
	{
		public virtual void OnAdLoaded()
		{
		}

		public virtual void OnAdFailedToLoad(int errorCode)
		{
		}
	}

	public class AdView : View
	{
		public AdView(Context context) : base(context)
		{
		}

		public AdSize AdSize { get; set; }
		public string AdUnitId { get; set; }
		public AdListener AdListener { get; set; }
		public bool IsLoading { get; private set; }

		public void LoadAd(AdRequest request)
		{
			IsLoading = true;
			// LoadAd here never shows an ad: it always reports failure code 3 on the UI looper,
			// whereas Google's AdView fetches one from the network.
			Android.App.Application.SynchronizationContext.Post(_ =>
			{
				IsLoading = false;
				AdListener?.OnAdFailedToLoad(3);
			}, null);
		}

		public void Resume()
		{
		}

		public void Pause()
		{
		}

		public void Destroy()
		{
		}
	}

	public class InterstitialAd
	{
		public InterstitialAd(Context context)
		{
		}

		public string AdUnitId { get; set; }
		public bool IsLoaded => false;
		public event EventHandler RewardedVideoAdClosed;

		public void LoadAd(AdRequest request)
		{
		}

		public void Show()
		{
		}
	}
}

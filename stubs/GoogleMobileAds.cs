// Plain stand-in for the Google Mobile Ads service (no ads are fetched): a banner loads blank at
// once and keeps whether it is shown, which the start prints.
using System;

namespace GoogleMobileAds.Api
{
	public enum AdPosition
	{
		Bottom
	}

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize ();
		public static readonly AdSize IABBanner = new AdSize ();
		public static readonly AdSize Leaderboard = new AdSize ();
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build ()
			{
				return new AdRequest ();
			}
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message;
	}

	public class BannerView
	{
		public static int created;
		public static BannerView current;

		public bool shown;
		public event EventHandler<EventArgs> AdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;

		public BannerView (string adUnitId, AdSize adSize, AdPosition position)
		{
			created++;
			current = this;
		}

		public void LoadAd (AdRequest request)
		{
			if (AdLoaded != null) AdLoaded (this, EventArgs.Empty);
		}

		public void Show ()
		{
			shown = true;
		}

		public void Hide ()
		{
			shown = false;
		}
	}
}

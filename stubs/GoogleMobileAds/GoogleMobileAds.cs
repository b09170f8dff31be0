// Stand-in for Google Mobile Ads (AdMob): MobileAds, AdRequest, AdSize, BannerView, RewardBasedVideoAd, Reward,
// CustomNativeEventArgs. Compiled into Game, beside src's own AdPosition and AdFailedToLoadEventArgs.
// A banner loads a frame after LoadAd and shows/hides as told; a rewarded video loads a frame after LoadAd and
// Show plays it to the end (OnAdRewarded, then OnAdClosed).
using System;
using StandIns;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class MobileAds
	{
		public static void Initialize(string appId)
		{
			Debug.Log("[Ads] initialise " + appId);
		}
	}

	public class AdRequest
	{
		AdRequest()
		{
		}

		public class Builder
		{
			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize(50);

		AdSize(int height)
		{
			Height = height;
		}

		public int Height { get; private set; }
	}

	public class Reward : EventArgs
	{
	}

	public class CustomNativeEventArgs : EventArgs
	{
	}

	public class BannerView
	{
		readonly string adUnitId;
		readonly AdPosition position;
		bool destroyed;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			this.adUnitId = adUnitId;
			this.position = position;
		}

		public void LoadAd(AdRequest request)
		{
			Debug.Log("[Ads] banner " + adUnitId + " loading");
			NextFrame.Run(() =>
			{
				if (destroyed)
				{
					return;
				}
				Debug.Log("[Ads] banner " + adUnitId + " loaded");
				OnAdLoaded?.Invoke(this, EventArgs.Empty);
			});
		}

		public void Show()
		{
			Debug.Log("[Ads] banner " + adUnitId + " shown at " + position);
		}

		public void Hide()
		{
			Debug.Log("[Ads] banner " + adUnitId + " hidden");
		}

		public void Destroy()
		{
			destroyed = true;
			Debug.Log("[Ads] banner " + adUnitId + " destroyed");
		}
	}

	public class RewardBasedVideoAd
	{
		static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();
		bool loaded;

		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<Reward> OnAdRewarded;

		RewardBasedVideoAd()
		{
		}

		public static RewardBasedVideoAd Instance => instance;

		// Run once per session (after Engine.Reset, before its first scene): no video is left loaded.
		[RuntimeInitializeOnLoadMethod]
		static void ResetAll()
		{
			instance.loaded = false;
		}

		public void LoadAd(AdRequest request, string adUnitId)
		{
			Debug.Log("[Ads] rewarded video " + adUnitId + " loading");
			NextFrame.Run(() =>
			{
				loaded = true;
				Debug.Log("[Ads] rewarded video " + adUnitId + " loaded");
			});
		}

		public bool IsLoaded()
		{
			return loaded;
		}

		public void Show()
		{
			if (!loaded)
			{
				Debug.Log("[Ads] rewarded video not loaded");
				return;
			}
			loaded = false;
			Debug.Log("[Ads] rewarded video played to the end");
			OnAdRewarded?.Invoke(this, new Reward());
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
	}
}

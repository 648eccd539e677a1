/*
 * Adapts the AdsAdapter interface to the TelviDor ad singleton. Init must run first: it registers
 * each GameEnviroment.AdsPlatform entry's app id and its insert, video, native and banner id lists
 * with TelviDor, then initialises TelviDor and subscribes to its click and cancel events. The
 * readiness checks ask TelviDor whether an ad of a given type is loaded, GetAdData reads
 * per-placement values from TelviDor's ad rules, and several show methods have empty bodies.
 */
using System;
using UnityEngine;

public class LandeTroAdapter:AdsAdapter
{
	float m_lastLoadAdsTime;

	public override void Init ()
	{
		base.Init ();
		
		foreach (var item in GameEnviroment.Instance.AdsPlatform) {
			// All platforms' ids are registered inside the loop, and TelviDor.Init is called once
			// only after the whole list has been set.
			MBSingleton<TelviDor>.Instance.SetAppId (item.platform, item.appId, item.appKey, item.openRule);
			MBSingleton<TelviDor>.Instance.SetAdvertisementId (item.platform, TelviDor.AdType.Insert, item.insertIds,item.openRule);
			MBSingleton<TelviDor>.Instance.SetAdvertisementId (item.platform, TelviDor.AdType.Video, item.videoIds, item.openRule);
			MBSingleton<TelviDor>.Instance.SetAdvertisementId (item.platform, TelviDor.AdType.Native, item.naviteIds, item.openRule);
			MBSingleton<TelviDor>.Instance.SetAdvertisementId (item.platform, TelviDor.AdType.Banner, item.bannerIds, item.openRule);
		}
		MBSingleton<TelviDor>.Instance.Init ();
		// Handlers are added with += on every Init call, so running Init twice subscribes each of
		// them twice.
		MBSingleton<TelviDor>.Instance.OnClick += Instance_OnClick;

		MBSingleton<TelviDor>.Instance.OnCancel += Instance_OnCancel;
	}

	/// <summary>
	/// Cancelling a video or insert ad stamps GlobalVars.Ads.LastTime with the real time since
	/// startup; cancels of other ad types leave it unchanged.
	/// </summary>
	void Instance_OnCancel (TelviDor.AdPlatform sdk, TelviDor.AdType adtype, string id)
	{
		if (TelviDor.AdType.Video == adtype) {
			GlobalVars.Ads.LastTime = Time.realtimeSinceStartup;
		} else if (TelviDor.AdType.Insert == adtype) {
			GlobalVars.Ads.LastTime = Time.realtimeSinceStartup;
		}
	}

	void Instance_OnClick (TelviDor.AdPlatform sdk, TelviDor.AdType adtype, string id)
	{
		if ( GameEnviroment.Instance.CurSkin== SkinName.DessertCrush &&GameEnviroment.Instance.EditorChannel== Channel.RalsaVio) {
			
		}
	}

	public override void ShowVideo (Action callBack,string videoid="")
	{
	}

	public override bool GetNativeAdLoaded ()
	{
		return MBSingleton<TelviDor>.Instance.FindState (TelviDor.AdType.Native, TelviDor.AdState.Loaded, string.Empty);
	}

	public override void ShowBanner ()
	{
	}
    public override bool ShowInsertAD(string id = "")
    {
        return false;
    }
    /// <summary>
    /// Base HideBanner always runs first; the TelviDor banner is then hidden only when
    /// HoldingBannerInGame is false.
    /// </summary>
    public override void HideBanner ()
	{
		base.HideBanner ();
        if (GameEnviroment.Instance.HoldingBannerInGame)
        {
            return;
        }
		MBSingleton<TelviDor>.Instance.HideBannerAd ();
	}

	public override void HideNativeAD ()
	{
		base.HideNativeAD ();
		MBSingleton<TelviDor>.Instance.HideNativeAd ();
	}

	public override void ShowNativeAD ()
	{
	}

	public override void ShowGiftAd (Action callBack,string videoId="")
	{   
	}

	public override void SDKExit ()
	{
		base.SDKExit ();
    }

	public override bool IsInsertADReady(string id="")
	{
		return MBSingleton<TelviDor>.Instance.FindState(TelviDor.AdType.Insert,TelviDor.AdState.Loaded,id);
	}

    public override bool DoIsGiftAdAvailable(string id = "")
    {
        // The CandyWorld and JellyJam skins check for a loaded video ad; every other skin checks
        // for a loaded insert ad.
        var flag = GameEnviroment.Instance.CurSkin == SkinName.CandyWorld || GameEnviroment.Instance.CurSkin == SkinName.JellyJam;
        if (flag)
        {
            return MBSingleton<TelviDor>.Instance.FindState(TelviDor.AdType.Video, TelviDor.AdState.Loaded, id);
        }
            return MBSingleton<TelviDor>.Instance.FindState(TelviDor.AdType.Insert,TelviDor.AdState.Loaded,id);
    }

	public override bool DoCanPlayVideo (string id="")
	{
		return MBSingleton<TelviDor>.Instance.FindState(TelviDor.AdType.Video,TelviDor.AdState.Loaded,id);
	}

	public bool TestAD (TelviDor.AdPlatform sdk, TelviDor.AdType adtype)
	{
		return MBSingleton<TelviDor>.Instance.TestAD (sdk, adtype);
	}
    /// <summary>
    /// For "freeCoins" it reads the rule's "number" entry, and for the seven listed reward
    /// placements it reads "rewarded_type". A result equal to default(T), such as 0 for int, falls
    /// back to defaultValue, and any other id returns defaultValue without using the rule. Example:
    /// GetAdData("freeCoins", 50) gives 50 when "number" is 0 and 120 when it is 120.
    /// </summary>
    public override T GetAdData<T>(string id, T defaultValue)
    {
        var data= MBSingleton<TelviDor>.Instance.GetAdsRule(id);
        
        if (id == "freeCoins")
        {
            var t = (T)Convert.ChangeType(data.GetData<T>("number"), typeof(T));
            if (t.Equals(default(T)))
            {
                return defaultValue;
            }
            return t;
        } else if ((id == "hardLevelReward")|| (id == "dailyReward")|| (id == "fiveMoves") || (id == "freeEntry") ||(id == "freeSpin")|| (id == "freeItem")|| (id == "freeLife")) {
            var t = (T)Convert.ChangeType(data.GetData<T>("rewarded_type"), typeof(T));
            if (t.Equals(default(T)))
            {
                return defaultValue;
            }
            return t;
        }
        return defaultValue;
    }
}

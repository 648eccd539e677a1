using System;

/// <summary>
/// The ads of the game (GlobalVars.Ads): full-screen ("insert") ads, rewarded videos, gift ads, banner and native ads.
/// A subclass (LandeTroAdapter) hands them to an ad SDK; this base has none ready, so every Show* shows nothing and
/// gives no reward. Players who bought the removal of ads (HasBuyRemoveAds) get no full-screen ads.
/// </summary>
public class AdsAdapter
{
    /// <summary>Time (realtimeSinceStartup) the last video or full-screen ad was closed.</summary>
    public float LastTime;
    public bool HasBuyRemoveAds;
    /// <summary>A full-screen ad was shown during a game: back on the map, MapController offers the removal of ads.</summary>
    public bool HasPopAdsInGameMode;

    int m_insertChances;

    public virtual void Init()
    {
    }

    public virtual void SDKExit()
    {
    }

    /// <summary>Plays a rewarded video; callBack runs when it has been watched.</summary>
    public virtual void ShowVideo(Action callBack, string videoid = "")
    {
    }

    public bool CanPlayVideo(string id = "")
    {
        return DoCanPlayVideo(id);
    }

    public virtual bool DoCanPlayVideo(string id = "")
    {
        return false;
    }

    /// <summary>Shows a gift (rewarded) ad; callBack runs when it has been watched.</summary>
    public virtual void ShowGiftAd(Action callBack, string videoId = "")
    {
    }

    public bool IsGiftAdAvailable(string id = "")
    {
        return DoIsGiftAdAvailable(id);
    }

    public virtual bool DoIsGiftAdAvailable(string id = "")
    {
        return false;
    }

    /// <summary>Shows a full-screen ad if one is ready; true when shown.</summary>
    public virtual bool ShowInsertAD(string id = "")
    {
        return false;
    }

    /// <summary>
    /// A chance for a full-screen ad: none after the removal of ads was bought; unless force, only every
    /// GlobalVars.ShowFullScreenADInterval-th chance shows one. True when shown.
    /// </summary>
    public bool ShowInsertAD(bool force, string id)
    {
        if (HasBuyRemoveAds)
            return false;
        if (!force && ++m_insertChances < GlobalVars.ShowFullScreenADInterval)
            return false;
        if (!ShowInsertAD(id))
            return false;
        m_insertChances = 0;
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            HasPopAdsInGameMode = true;
        return true;
    }

    public virtual bool IsInsertADReady(string id = "")
    {
        return false;
    }

    public virtual void ShowBanner()
    {
    }

    public virtual void HideBanner()
    {
    }

    public virtual void ShowNativeAD()
    {
    }

    public virtual void HideNativeAD()
    {
    }

    public virtual bool GetNativeAdLoaded()
    {
        return false;
    }

    /// <summary>A value the ad's server rule sets for the ad id (e.g. the coins a video gives), else defaultValue.</summary>
    public virtual T GetAdData<T>(string id, T defaultValue)
    {
        return defaultValue;
    }

    /// <summary>Off while the player leaves the app to pay, so that coming back shows no ad.</summary>
    public void SetResumeAdOff(bool off)
    {
    }
}

/*
 * Popup offering one heart for watching a video ad, in two phases tracked by
 * m_bAWatchVideoHeartToCollect. The first press of the watch button records the watch time and
 * plays an ad. The ad's completion callback sets the flag and switches the texts to collect mode.
 * After that, either button calls Collect, which grants the heart, stores the time and closes the
 * popup.
 */
using System;
using UnityEngine;


public class UIWatchVideo : UIWindow
{
    private UILabel m_watchVideoText;
    private UILabel m_watchVideoBtnText;
    private UISprite m_watchVideoPic;
    private bool m_bAWatchVideoHeartToCollect = false;

    public UIWatchVideo()
    {
    }

    public override void OnCreate()
    {
        m_bAWatchVideoHeartToCollect = false;
        m_watchVideoText = GetChildComponent<UILabel>("MessageLabel");
        m_watchVideoBtnText = GetChildComponent<UILabel>("BtnText");
        m_watchVideoPic = GetChildComponent<UISprite>("WatchVideoPic");
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            if (m_bAWatchVideoHeartToCollect)
            {
                Collect();
            } 
            else 
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            }
        });

        AddChildComponentMouseClick("WatchVideoBtn", () =>
        {
			// The watch tick is stored in memory and under "LastWatchHeartVideoTickL" on every
			// press, including the collect press.
			LocalUser.Current.LastWatchHeartVideoTick = DateTime.Now.Ticks;
			DB.SetLong("LastWatchHeartVideoTickL",LocalUser.Current.LastWatchHeartVideoTick);
			
			if (m_bAWatchVideoHeartToCollect) {
				Collect();
			} 
			else
			{
				// Only when the ad callback runs does the window switch to collect mode and hide
				// the picture.
				GlobalVars.Ads.ShowVideo (() => {
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent ("Ads:GetAHeart");
					m_bAWatchVideoHeartToCollect = true;
					m_watchVideoText.text = Localization.Get ("UIWatchVideoCollectText");
					m_watchVideoBtnText.text = Localization.Get ("UIWatchVideoCollect");
					m_watchVideoPic.gameObject.SetActive (false);
				}, "");
			}
		});
    }
    
    /// <summary>
    /// Clears the flag first so the heart is granted once per watched ad, then adds exactly one
    /// heart tagged "WatchVideo".
    /// </summary>
    private void Collect()
    {
		m_bAWatchVideoHeartToCollect = false;

		if(GameEnviroment.Instance.EnableGA){
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GetFreeHeart:WatchVideo");
        }
        
        HeartManager.HeartEvent = "WatchVideo";
        HeartManager.AddHeart(1);
        DB.SetString("WatchVideoTime", Convert.ToString(DateTime.Now));
        
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
    }

    public override void OnShow()
    {
    }
}

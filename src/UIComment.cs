/*
 * Shows a five-star rating prompt anchored to the bottom of the screen. Star clicks record the
 * chosen index and fill stars up to it. OK, once a star is chosen, disables itself, shows a
 * thank-you text, reports the rating and after half a second starts a timed sequence. OnUpdate
 * then steps through a loading sprite, a completion mark and finally closes the popup; OnShow
 * resets all of this state.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UIComment : UIWindow {
    UILabel m_commentInfo;
    UISprite m_loading;
    UISprite m_complete;
    UISprite m_loadingBg;
    Transform m_starsTran;
    List<UIButton> m_stars;
    
    /// <summary>
    /// Chosen star, 0 to 4, or -1 when none is chosen; OK does nothing at -1.
    /// </summary>
    int m_index = -1;
    /// <summary>
    /// Set when the timed sequence starts; set to -1 after the popup closes, which stops the
    /// sequence because each step needs a positive value.
    /// </summary>
    float m_startTime;
    bool m_click = false;
    public UIComment()
    {

    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;

    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_commentInfo = GetChildComponent<UILabel>("CommentInfoTxt");
        m_loading = GetChildComponent<UISprite>("Loading");
        m_complete = GetChildComponent<UISprite>("Complete");
        m_starsTran = GetChildComponent<Transform>("Comment");
        m_loadingBg = GetChildComponent<UISprite>("LoadingBg");
        m_stars = new List<UIButton>();
        for (int i = 0; i < 5; i++)
        {
            m_stars.Add(GetChildComponent<UIButton>("Star" + (i+1)));
            AddChildComponentMouseClick("Star" + (i+1), OnStarClick);
        }

        AddChildComponentMouseClick("OKBtn", () =>
            {
                if (m_index == -1)
                    return;
                if (m_click)
                    return;
                
                GetChildComponent<UIButton>("OKBtn").isEnabled = false;
                // A five-star rating also stores NeedPopRate = 1; both branches show the same
                // text.
                if (m_index == 4)
                {
                    m_commentInfo.text = Localization.Get("UICommentInfo2");
                    
                    DB.SetInt("NeedPopRate", 1);
                }
                else
                {


                    m_commentInfo.text = Localization.Get("UICommentInfo2");
                }
                if (GameEnviroment.Instance.EnableGA)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Social:Rate Stars" + (m_index + 1), 1.0f);
                // The sequence begins only after the 0.5 second delay, when m_click becomes true
                // and the stars are hidden.
                Timer.AddDelayFunc(0.5f, () =>
                    {
                        m_startTime = Timer.GetSysTimeSinceStartUp();
                        m_click = true;
                        m_starsTran.gameObject.SetActive(false);
                    });
            });
    }

    void OnStarClick()
    {
        // Example: clicking Star3 gives index 2, so stars 0 to 2 get the filled sprite and 3 to 4
        // the empty one.
        m_index = m_stars.IndexOf(UIButton.current);
        for (int i = 0; i < 5; i++)
        {
            if( i<= m_index)
                m_stars[i].normalSprite = "starComment";
            else
                m_stars[i].normalSprite = "starComment1";
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_click)
        {
            // Timeline from m_startTime: under 1 second the loading sprites show, under 2 the
            // complete sprite replaces them, nothing changes between 2 and 3, and after 3 the
            // popup closes.
            if (Timer.GetSysTimeSinceStartUp() - m_startTime < 1 && m_startTime > 0)
            {
                m_loadingBg.gameObject.SetActive(true);
                m_loading.gameObject.SetActive(true);
            }
            else if (Timer.GetSysTimeSinceStartUp() - m_startTime < 2 && m_startTime > 0)
            {
                m_loading.gameObject.SetActive(false);
                m_loadingBg.gameObject.SetActive(false);
                m_complete.gameObject.SetActive(true);
            }
            else if (Timer.GetSysTimeSinceStartUp() - m_startTime > 3 && m_startTime > 0)
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                m_startTime = -1;
            }
            
        }
        
    }

    public override void OnShow()
    {
        base.OnShow();

		if (GlobalVars.UseSFX) 
		{
			AudioController.Play ("BoardIn");
		}

        m_click = false;
        m_commentInfo.text = Localization.Get("UICommentInfo1");
        
		
        m_loading.gameObject.SetActive(false);
        m_loadingBg.gameObject.SetActive(false);
        m_complete.gameObject.SetActive(false);
        m_starsTran.gameObject.SetActive(true);
        for (int i = 0; i < 5; i++)
        {
            m_stars[i].isEnabled = true;
        }
        m_index = -1;
        GetChildComponent<UIButton>("OKBtn").isEnabled = true;
    }
}

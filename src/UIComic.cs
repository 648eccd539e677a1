/*
 * Plays the opening comic animation and then moves the player into the match-3 stage. OnShow
 * starts the comic music and a small skip area; OnUpdate watches the animation and, once it stops,
 * widens the tap area and calls Finish two seconds later. Finish either just closes the popup when
 * the HUD object already exists, or shows a loading screen and calls the static EnterGame, which
 * sets up stage data and switches to the match-3 task.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIComic : UIWindow
{
    Animation m_ani;
    UILabel m_skipLbl;
    
    BoxCollider m_box;



    /// <summary>
    /// System time when the comic ended; 0 means not yet ended, and it goes back to 0 when OnUpdate
    /// triggers Finish.
    /// </summary>
    float finishTime;

    public UIComic()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_ani = this.GetChildComponent<Animation>("ComicBody");
        m_skipLbl = this.GetChildComponent<UILabel>("SkipLabel");
        m_box = this.GetChildComponent<BoxCollider>("BtSkip");

        AddChildComponentMouseClick("BtSkip", OnSkipBtn);
    }

    void OnSkipBtn()
    {
        Finish();
    }

    void Finish()
    {
        // When the HUD object is found only the popup closes; otherwise music fades out over 1
        // second and, under the loading screen, the popup closes, this window is destroyed and
        // EnterGame runs.
        GameObject hud = GameObject.Find("NGUIRootUI/CenterAnchor/UIHud");
        if (hud != null)
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        }
        else
        {
            AudioController.StopMusic(1f);
            UILoading.ShowLoading(() =>
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                UIWindowManager.Singleton.DestroyWindow(this);
				EnterGame();
            });
        }
    }

    IEnumerator WaitConfigLoading(string id, string url)
    {
        float waitDownloadConfigStartTime = 0f;
        waitDownloadConfigStartTime = Time.realtimeSinceStartup;
        // Waits only when ABTest is 99, polling every 0.5 seconds; after 3 seconds it reports the
        // timeout and forces DownloadConfigFinished to true so EnterGame still runs.
        if (GlobalVars.ABTest == 99)
        {
            while (GlobalVars.DownloadConfigFinished == false)
            {
                if (Time.realtimeSinceStartup - waitDownloadConfigStartTime > 3f)
                {
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LoginTrack:Wait download config timeout");
                    }
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Downloading Config Not Finished");
                    }
                    TDGAMission.OnBegin("下載配置文件超時");
                    TDGAMission.OnCompleted("下載配置文件超時");
                    Debug.Log("Waiting DownloadConfig TimeOut!");
                    GlobalVars.DownloadConfigFinished = true;
                    break;
                }
                Debug.Log("************** wait configdownloading");
                yield return new WaitForSeconds(0.5f);
            }
        }
        EnterGame();
    }

    public static void EnterGame()
    {
        Match3Application.Singleton.EnterLoading();
        GlobalVars.CurStageData = StageData.CreateStageData();
        // Stage data is loaded for the current CurStageNum, before CurStageNum is set to 1 further
        // down.
        GlobalVars.CurStageData.LoadStageData(GlobalVars.CurStageNum);

        GlobalVars.InvokeStarterStep(StarterStep.FinishComic);

        HudManager.Instance.HideAllItem(false);
        
        HeartManager.EnterStage();
        
        GlobalVars.CurStageNum = 1;
        LocalUser.Current.GameStatistics.GetStageStatistics().StartPlay();
        BaseApplication.BaseSingleton.ChangeStateNextFrame(BaseTaskStage.MATCH3_TASK);
        
        GlobalVars.EnterGame();
        GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
        if (GlobalVars.TDAccount != null)
        {
            GlobalVars.TDAccount.SetLevel(LocalUser.Current.StageAvailableCount);
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        finishTime = 0f;
        if (GlobalVars.UseMusic)
            AudioController.PlayMusic("StartComic");
        else
            AudioController.Stop("StartComic");
        m_skipLbl.text = Localization.Get("UISkip");
        // The skip collider starts at 200 by 200 and grows to 2048 by 2048 once the comic ends.
        m_box.size = new Vector3(200, 200, 0);

        GlobalVars.Ads.HideBanner();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        
        // Fires once when the animation stops while shown: switches the label to the complete
        // text, widens the tap area and stamps finishTime. Finish follows when more than 2 seconds
        // have passed, and only if the stamp is above 1 second.
        if (m_ani.isPlaying == false && uiWindowState == UIWindowStateEnum.Show && finishTime <= 0f)
        {
            m_skipLbl.text = Localization.Get("UIComicComplete");
            m_box.size = new Vector3(2048, 2048, 0);
            finishTime = Timer.GetSysTimeSinceStartUp();
        }
        if (finishTime > 1f)
        {
            if (Timer.GetSysTimeSinceStartUp() - finishTime > 2f)
            {
                finishTime = 0f;
                Finish();
            }
        }
    }

}

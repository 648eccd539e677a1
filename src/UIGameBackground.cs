/*
 * A background window drawn on the game camera and scaled to the screen height, which switches a
 * dust particle object on and off as the window shows and hides. ShowGameBackground chooses a
 * background by app flow, using Background1 for Normal and Riddle and Background2 for every other
 * flow, and then shows the window. ShowDark plays the forward tween on the background chosen by
 * the same rule. OnCreate must run first, because showing and hiding use the particle object it
 * finds.
 */
#pragma warning disable 0067

using UnityEngine;

/// <summary>
/// 游戏背景界面
/// </summary>
public class UIGameBackground : UIWindow
{
    private GameObject m_gameAreaParticle;

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_gameAreaParticle = UIToolkits.FindChild(GlobalVars.cameraGame.transform, "BgDust").gameObject;
        var obj = GameObject.Find("LoadingPanel");
        // The scale is screen height divided by 1136, so a height of 2272 gives a scale of 2 and a
        // height of 568 gives 0.5.
        float scale = BaseApplication.BaseSingleton.Height / 1136.0f;
        mUIObject.transform.localScale = new Vector3(scale, scale, 1);
    }

    public override void OnShow()
    {
        base.OnShow();

        m_gameAreaParticle.SetActive(true);
    }

    public override void OnHide()
    {
        base.OnHide();

        m_gameAreaParticle.SetActive(false);
    }

    public void ShowGameBackground()
    {
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            GetChildComponent<UISprite>("Background1").gameObject.SetActive(true);
            GetChildComponent<UISprite>("Background2").gameObject.SetActive(false);
        }
        else
        {
            GetChildComponent<UISprite>("Background2").gameObject.SetActive(true);
            GetChildComponent<UISprite>("Background1").gameObject.SetActive(false);
        }
        ShowWindow();
    }

    public void ShowDark()
    {
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal|| GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            var tween = GetChildComponent<UITweener>("Background1");
            tween.PlayForward();
        }
        else
        {
            var tween = GetChildComponent<UITweener>("Background2");
            tween.PlayForward();
        }
    }
}

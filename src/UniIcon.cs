/*
 * Shows an icon string on one of five optional sprites, chosen by the string's prefix. SetIcon
 * first hides every assigned sprite. It then activates the sprite whose prefix matches and gives
 * it the text after the prefix as its sprite name.
 */
using UnityEngine;
using System;


public class UniIcon:MonoBehaviour
{
    public string iconString;
    public UISprite uiSingleIcon;
    public UISprite uiBoardIcon;
    public UISprite uiBackgroundIcon;
    public UISprite uiRiddle;
    public UISprite uiActivity;

    /// <summary>
    /// A string with no known prefix leaves all sprites hidden, though iconString still records it;
    /// a null string throws at StartsWith once any sprite is assigned.
    /// </summary>
    public void SetIcon(string str, bool makePixelPerfect = false)
    {
        iconString = str;
        if (uiSingleIcon != null)
            uiSingleIcon.gameObject.SetActive(false);
        if (uiBoardIcon != null)
            uiBoardIcon.gameObject.SetActive(false);
        if(uiBackgroundIcon!=null)
            uiBackgroundIcon.gameObject.SetActive(false);
        if(uiRiddle!=null)
            uiRiddle.gameObject.SetActive(false);
        if(uiActivity!=null)
            uiActivity.gameObject.SetActive(false);

        // "UISingle:star" shows uiSingleIcon with sprite name "star"; no prefix begins another, so
        // at most one sprite is shown.
        if (uiSingleIcon != null && str.StartsWith("UISingle:"))
        {
            uiSingleIcon.gameObject.SetActive(true);
            uiSingleIcon.spriteName = str.Substring("UISingle:".Length);
            // makePixelPerfect applies only to the sprite just shown.
            if (makePixelPerfect)
                uiSingleIcon.MakePixelPerfect();
        }

        if (uiBoardIcon != null && str.StartsWith("UIBoard:"))
        {
            uiBoardIcon.gameObject.SetActive(true);
            uiBoardIcon.spriteName = str.Substring("UIBoard:".Length);
            if (makePixelPerfect)
                uiBoardIcon.MakePixelPerfect();
        }

        if (uiBackgroundIcon != null && str.StartsWith("UIBackground:"))
        {
            uiBackgroundIcon.gameObject.SetActive(true);
            uiBackgroundIcon.spriteName = str.Substring("UIBackground:".Length);
            if (makePixelPerfect)
                uiBackgroundIcon.MakePixelPerfect();
        }

        if (uiRiddle != null && str.StartsWith("UIRiddle:"))
        {
            uiRiddle.gameObject.SetActive(true);
            uiRiddle.spriteName = str.Substring("UIRiddle:".Length);
            if (makePixelPerfect)
                uiRiddle.MakePixelPerfect();
        }

        if (uiActivity != null && str.StartsWith("UIActivity:"))
        {
            uiActivity.gameObject.SetActive(true);
            uiActivity.spriteName = str.Substring("UIActivity:".Length);
            if (makePixelPerfect)
                uiActivity.MakePixelPerfect();
        }
    }
}

/*
 * Shows a queue of story tips one at a time in a dialog, using a typewriter text effect and a
 * portrait sprite, and runs a callback once the queue is empty. ShowBlockText appends one tip,
 * while ShowAreaText replaces the queue with the tips for the player's current map area. Both set
 * the callback and start the first tip, and each later press advances the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIStory : UIWindow
{
    TypewriterEffect m_dialogTypeWriter;
    UILabel m_dialogLabel;
    UISprite m_headSprite;
    System.Action m_afterDialogFunc;

    PressReceiver m_pressReceiver;

    List<StoryData> m_Tips;
    /// <summary>
    /// True from the moment a tip starts typing until the typewriter's onFinished handler clears
    /// it, so presses during typing are ignored.
    /// </summary>
    bool m_bBlocked = false;

    public override void OnShow()
    {
        base.OnShow();

        m_pressReceiver.OnPressFunc = OnTouchBegin;
    }

    public override void OnHide()
    {
        base.OnHide();

        m_pressReceiver.OnPressFunc = null;

        m_Tips.Clear();
    }

    public void OnTouchBegin()
    {
        if (m_bBlocked)
        {
            return;
        }

        // Example: with two tips queued, the first press shows tip one and blocks. Once it
        // finishes typing, the next press shows tip two, and the press after that runs
        // m_afterDialogFunc.
        if (m_Tips != null && m_Tips.Count > 0)
        {
            m_bBlocked = true;
            m_dialogLabel.text = m_Tips[0].Content;
            m_headSprite.spriteName = m_Tips[0].Img;
            m_dialogTypeWriter.ResetToBeginning();
            m_Tips.RemoveAt(0);
        }
        else
        {
            m_afterDialogFunc();
        }
    }

    public void ShowBlockText(StoryData story, System.Action func)
    {
        m_Tips.Add(story);
        m_afterDialogFunc = func;
        EventDelegate.Set(m_dialogTypeWriter.onFinished, () =>
            {
                m_bBlocked = false;
            });
        OnTouchBegin();
    }

    public void ShowAreaText(System.Action func)
    {
        var mapArea = MapController.Instance.GetMapAreaIndex(LocalUser.Current.StageAvailableCount) + 1;
        m_Tips = CapsConfig.AreaTips.Where(p => p.BlockStage == mapArea).ToList();
        m_afterDialogFunc = func;
        EventDelegate.Set(m_dialogTypeWriter.onFinished, () =>
            {
                m_bBlocked = false;
            });
        if (m_Tips.Count > 0)
        {
            OnTouchBegin();
        }
    }

    public override void OnCreate()
    {
        base.OnCreate();

        CapsConfig.Instance.LoadAreaTips();

        m_Tips = new List<StoryData>();

        m_dialogTypeWriter = this.GetChildComponent<TypewriterEffect>("DialogContent");
        m_dialogLabel = this.GetChildComponent<UILabel>("DialogContent");
        m_headSprite = this.GetChildComponent<UISprite>("DialogImg");
        m_pressReceiver = this.GetChildComponent<PressReceiver>("Dialog");
    }
}

/*
 * Shows a popup listing every unlocked stage with fewer than three stars as a grid of clickable
 * buttons cloned from a template, so the player can pick one and jump to it on the map. OnShow
 * rebuilds the grid and clears the selection. Each button's click handler records its stage and
 * enables Play, and OnPlay closes the popup, then moves the map to the chosen stage before
 * clicking it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UIGetMoreStar : UIWindow
{
    private UIButton m_levelItem;
    private UIScrollView m_levelList;
    private List<UIButton> m_levels = new List<UIButton>();
    private UIButton m_curSelect;
    private UIButton m_playButton;
    /// <summary>
    /// Zero-based stage index of the selected button, not its grid position; -1 means nothing is
    /// selected.
    /// </summary>
    private int m_curSelectIndex;

    public override void OnCreate()
    {
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
        AddChildComponentMouseClick("PlayBtn", OnPlay);
        m_levelList = GetChildComponent<UIScrollView>("ListLevel");
        m_playButton = GetChildComponent<UIButton>("PlayBtn");
        m_levelItem = m_levelList.transform.Find("Level").GetComponent<UIButton>();
    }

    public override void OnShow()
    {
        // Destroys the clones from the previous showing so the grid is not duplicated.
        Clear();
        var index = 0;
        for (var i = 0; i < LocalUser.Current.StageAvailableCount; ++i)
        {
            if (LocalUser.Current.StageStars[i] < 3)
            {
                var obj = GameObject.Instantiate(m_levelItem.gameObject) as GameObject;
                obj.transform.parent = m_levelItem.transform.parent;
                obj.transform.localPosition = m_levelItem.transform.localPosition;
                obj.transform.localScale = m_levelItem.transform.localScale;

                // index counts only qualifying stages and lays them out three per row, 120 apart
                // across and 150 down; the fifth (index 4) lands one column right and one row
                // down.
                obj.transform.LocalPositionX(m_levelItem.transform.localPosition.x + index % 3 * 120);
                obj.transform.LocalPositionY(m_levelItem.transform.localPosition.y - index / 3 * 150);
                obj.SetActive(true);
                var ui = obj.GetComponent<UIButton>();
                InitItem(ui, i);
                m_levels.Add(ui);
                index = index + 1;
            }
        }
        m_curSelect = null;
        m_curSelectIndex = -1;
        m_playButton.isEnabled = false;
    }

    private void Clear()
    {
        for (var i = 0; i < m_levels.Count; ++i)
        {
            GameObject.Destroy(m_levels[i].gameObject);
        }
        m_levels.Clear();
    }

    private void OnPlay()
    {
        if (m_curSelectIndex != -1)
        {
            // The map takes one-based stage numbers; the callback reads m_curSelectIndex when the
            // move completes.
            Clear();
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            MapController.Instance.MoveToStage(m_curSelectIndex + 1, () =>
                {
                    MapController.Instance.ClickStage(m_curSelectIndex + 1);
                });
        }
        else
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        }
    }

    private void InitItem(UIButton button, int index)
    {
        var select = button.transform.Find("LevelFrame").GetComponent<UISprite>();
        select.gameObject.SetActive(false);
        var num = button.transform.Find("LevelTxt").GetComponent<NumberDrawer>();
        num.SetNumberRapid(index + 1);
        var selectImg = UIToolkits.FindComponent<UISprite>(button.transform, "Select");
        // Stages listed in CapsConfig.HardStages use the _hard variant of the star sprite, which
        // is picked by star count.
        if (CapsConfig.HardStages.Count(p => p.StageNum == index + 1) > 0)
        {
            button.transform.FindChild<UISprite>("Star").spriteName = "MapPointStar" + LocalUser.Current.StageStars[index] + "_hard";
        }
        else
        {
            button.transform.FindChild<UISprite>("Star").spriteName = "MapPointStar" + LocalUser.Current.StageStars[index];
        }
        UIToolkits.AddChildComponentMouseClick(button.gameObject, () =>
            {
                // Hides the previous button's highlight so only one button is highlighted at a
                // time.
                if (m_curSelect != null)
                {
                    UIToolkits.FindComponent<UISprite>(m_curSelect.transform, "Select").gameObject.SetActive(false);
                }
                m_curSelect = button;
                m_curSelectIndex = index;
                m_playButton.isEnabled = true;
                selectImg.gameObject.SetActive(true);
            });
    }
}

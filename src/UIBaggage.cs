/*
 * Shows the player's stored items as a grid in a bag window and lets them tap one to open an intro
 * board with its name, description, optional expiry countdown and, when allowed, a use button.
 * OnCreate wires the buttons and subscribes to item time-outs, while OnShow, time-outs and UseItem
 * all rebuild the grid through RefreshItems. Tapping a slot stores that item in m_currentItem,
 * which UseItem and the per-frame countdown in OnUpdate then read, so both depend on a slot having
 * been tapped first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;


public class UIBaggage : UIWindow
{
    /// <summary>
    /// Slot pool: index 0 is the slot found in the window and serves as the clone template and
    /// layout origin; clones are appended and never removed, so the pool only grows.
    /// </summary>
    List<Transform> m_items = new List<Transform>();
    private UITweener m_introBoard;
    public override void OnCreate()
    {
        m_items.Add(GetChildComponent<Transform>("ItemTrans"));
        m_introBoard = GetChildComponent<UITweener>("IntroBoard");
        m_timeCountDown = GetChildComponent<UILabel>("TimeCount");
        // The handler ignores time-outs while the window is hidden, since OnShow rebuilds the grid
        // anyway.
        GameUserItemManager.Instance.OnItemTimeOut += Instance_OnItemTimeOut;
        // Tapping the board plays its tween backwards and deactivates it when finished; clearing
        // first leaves only the hide callback attached for this run.
        UIToolkits.AddChildComponentMouseClick(m_introBoard.gameObject, () =>
        {
            m_introBoard.onFinished.Clear();
            m_introBoard.PlayReverse();
            m_introBoard.onFinished.Set(() =>
            {
                m_introBoard.gameObject.SetActive(false);
            });
        });
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            mCurGameState.ClosePopUpWindow();
        });
        // Consumes the tapped item, then closes the board in the same way as tapping it.
        AddChildComponentMouseClick("UseBtn", () =>
        {
            UseItem();
            m_introBoard.onFinished.Clear();
            m_introBoard.PlayReverse();
            m_introBoard.onFinished.Set(() =>
            {
                m_introBoard.gameObject.SetActive(false);
            });
        });
        // Baseline height for the countdown label; each slot tap places the label 20 units below
        // it, or exactly on it when the use button is shown.
        m_originTimeCountY = m_timeCountDown.transform.localPosition.y;
    }

    private void Instance_OnItemTimeOut(List<GameUserItemManager.GameUserItem> timeOutItems)
    {
        if (!Visible)
            return;
        RefreshItems();
    }

    List<GameUserItemManager.GameUserItem> m_storeItems;
    private UILabel m_timeCountDown;
    private float m_originTimeCountY;
    private float m_lastupdatetime;
    public override void OnShow()
    {
        base.OnShow();
        RefreshItems();
        m_introBoard.gameObject.SetActive(false);
    }


    private void RefreshItems()
    {
        m_storeItems = GameUserItemManager.Instance.GetBagItems();
        //隐藏多余元素
        for (int i = 0; i < m_items.Count; i++)
            m_items[i].gameObject.SetActive(false);
        for (int i = 0; i < m_storeItems.Count; i++)
        {
            Transform storeItemTrans = null;
            // A clone is added only when the pool is short, one per pass; with a pool of 1 and 4
            // items, passes 1 to 3 each add one, ending with 4 slots.
            if (i > 0 && m_items.Count < m_storeItems.Count)
            {
                storeItemTrans = UIToolkits.Instantiate(m_items[0].gameObject).transform;
                m_items.Add(storeItemTrans);
            }
            var storeItem = m_storeItems[i];
            storeItemTrans = m_items[i];
            storeItemTrans.gameObject.SetActive(true);
            storeItemTrans.name = "Item" + i;
            // Three columns 150 apart and rows 200 apart going down; item 4 lands at column 1, row
            // 1, that is template x + 150, template y - 200.
            storeItemTrans.LocalPositionX(m_items[0].localPosition.x + i % 3 * 150);
            storeItemTrans.LocalPositionY(m_items[0].localPosition.y - i / 3 * 200);

            var name = storeItemTrans.FindComponent<UILabel>("ItemName");
            name.text = Localization.Get("ItemName" + m_storeItems[i].Item.ToInt());
            var num = storeItemTrans.FindComponent<UILabel>("ItemNum");
            num.text = "x" + storeItem.Count;
            if (storeItem.Type == GameUserItemManager.UserItemType.Time)
            {
                storeItemTrans.FindComponent<UISprite>("TimeItem").gameObject.SetActive(true);
            }
            else
            {
                storeItemTrans.FindComponent<UISprite>("TimeItem").gameObject.SetActive(false);
            }
            var btn = storeItemTrans.FindComponent<UIButton>("ItemBtn");
            btn.normalSprite = m_storeItems[i].Item.ToString();

            // storeItemTrans and storeItem are declared inside the loop, so each button's handler
            // captures its own slot and item.
            UIToolkits.AddChildComponentMouseClick(btn.gameObject, () =>
            {
                m_introBoard.transform.position = storeItemTrans.position;
                m_introBoard.transform.FindComponent<UILabel>("ItemName").text = Localization.Get("ItemName" + storeItem.Item.ToInt());
                m_introBoard.transform.FindComponent<UILabel>("ItemIntro").text = Localization.Get("Intro_" + storeItem.Item);
                m_introBoard.gameObject.SetActive(true);
                m_introBoard.onFinished.Clear();
                m_introBoard.direction = AnimationOrTween.Direction.Forward;
                m_introBoard.ResetToBeginning();
                m_introBoard.PlayForward();

                // Zeroing the timestamp makes the next OnUpdate pass its one-second check and
                // write the countdown text at once.
                m_lastupdatetime = 0;
                // Only items with a set end time that has not yet passed get a countdown.
                if (storeItem.EndTime !=DateTime.MinValue&& storeItem.LeftTime > TimeSpan.Zero)
                {
                    m_timeCountDown.gameObject.SetActive(true);
                }
                else
                    m_timeCountDown.gameObject.SetActive(false);
                
                m_currentItem = storeItem;
                m_timeCountDown.LocalPositionY(m_originTimeCountY - 20);
                // The use button appears only for items usable from the bag while hearts are below
                // the maximum.
                if (!storeItem.ItemData.UseInBag)
                    m_introBoard.transform.FindComponent<UIButton>("UseBtn").gameObject.SetActive(false);
                else if(HeartManager.HeartCount!=HeartManager.MaxHeartCount)
                {
                    m_timeCountDown.LocalPositionY(m_originTimeCountY);
                    m_introBoard.transform.FindComponent<UIButton>("UseBtn").gameObject.SetActive(true);
                }
                else
                    m_introBoard.transform.FindComponent<UIButton>("UseBtn").gameObject.SetActive(false);
            });
        }
        if (m_storeItems.Count == 0)
            GetChildComponent<Transform>("Empty").gameObject.SetActive(true);
        else
            GetChildComponent<Transform>("Empty").gameObject.SetActive(false);
    }

    /// <summary>
    /// Consumes one unit of m_currentItem; the two heart items also add hearts and, with analytics
    /// on, log a heart source event.
    /// </summary>
    private void UseItem()
    {
        GameUserItemManager.ItemEvent = "Bag";
        GameUserItemManager.Instance.UseItem(m_currentItem.Item, 1);
        AudioController.Play("Purchase");
        switch (m_currentItem.Item)
        {
            case PurchasedItem.Item_AddOneHeart:
                HeartManager.HeartEvent = "Bag";
                HeartManager.AddHeart(1);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Heart", 1, "UseItem", "AddOnHeart");
                }
                break;
            case PurchasedItem.Item_Hearts:
                HeartManager.HeartEvent= "Bag";
                HeartManager.AddHeart(6);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Heart", HeartManager.MaxHeartCount-HeartManager.HeartCount, "UseItem", "Add5Heart");
                }
                break;
        }


        // Rebuilds the grid so the new count, or the item's removal, shows.
        RefreshItems();
    }
    public override void OnUpdate()
    {
        base.OnUpdate();
        // Text is refreshed at most once per second of startup time.
        if (m_timeCountDown.gameObject.activeSelf)
        {
            if (Timer.GetSysTimeSinceStartUp() - m_lastupdatetime > 1)
            {
                m_lastupdatetime = Timer.GetSysTimeSinceStartUp();
                m_timeCountDown.text = string.Format(Localization.Get("ItemTimeOut"), GetTimeCountDownString(m_currentItem.LeftTime));
            }
        }
    }

    /// <summary>
    /// Chinese text is built by StringHelper; otherwise only the largest units are shown, so 1 day
    /// 0 hours 30 minutes gives days then minutes, 45 seconds gives "1Min", and zero gives an empty
    /// string.
    /// </summary>
    public static string GetTimeCountDownString(TimeSpan span)
    {
        if(GameEnviroment.Instance.CurLanguage == Language.Chinese)
        {
            return StringHelper.GetTimeCountDownString(span);
        }
        if (span.Days > 0)
        {
            if(span .Hours>0)
                return span.Days + Localization.Get("TxtDays") + " " + span.Hours + Localization.Get("TxtHours") + " " + span.Minutes + Localization.Get("TxtMin");
            return span.Days + Localization.Get("TxtDays") + " " + span.Minutes + Localization.Get("TxtMin");
        }
        if (span.Hours>0)
        {
            return span.Hours + Localization.Get("TxtHours") + " " + span.Minutes + Localization.Get("TxtMin");
        }
        if(span.Minutes>0)
        {
            return span.Minutes + Localization.Get("TxtMin");
        }
        if(span.Seconds>0)
        {
            return "1Min";
        }
        return string.Empty;
    }

    /// <summary>
    /// Set only by a slot tap; read by UseItem and OnUpdate.
    /// </summary>
    private GameUserItemManager.GameUserItem m_currentItem;
}

/*
 * Reward popup that gathers gold and items into up to eight slot transforms. The static AppendGold
 * and AppendItem calls create the window if no instance exists yet. ShowItems then shows only the
 * filled slots and opens the popup. OnBack flies the rewards to the HUD, credits the coins after a
 * delay and closes the popup. OnHide clears the gathered state and runs the stored callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class UINewItem : UIWindow
{
    /// <summary>
    /// Slots Item1 to Item8. Gold and every distinct item each take one slot, so at most eight
    /// entries fit.
    /// </summary>
    List<Transform> m_items = new List<Transform>();
    Transform m_goldFrom;
    Transform m_goldTo;
    static UINewItem m_instance;
    int m_addGold = 0;
    /// <summary>
    /// Next unused slot. ShowItems activates only the slots below this index.
    /// </summary>
    int m_freeIndex = 0;
    int m_goldIndex = 0;
    Dictionary<PurchasedItem, int> m_getItemMap = new Dictionary<PurchasedItem, int>();
    /// <summary>
    /// Maps each item to its slot, so repeated AppendItem calls update the same slot.
    /// </summary>
    Dictionary<PurchasedItem, int> m_itemIndexMap = new Dictionary<PurchasedItem, int>();
    /// <summary>
    /// Slot transforms in the order items were added, used as fly-effect start points in OnBack.
    /// </summary>
    List<Transform> m_froms = new List<Transform>();
    Action m_callback = null;
	UIButton m_okBtn;
    public UINewItem()
        :base()
    {

    }

    public override void OnCreate()
    {
        m_instance = this;
        base.OnCreate();
		m_okBtn = this.GetChildComponent<UIButton>("OKBtn");
        AddChildComponentMouseClick("OKBtn",OnBack);
        for(int i = 0; i < 8; i ++)
        {
            m_items.Add(GetChildComponent<Transform>("Item"+(i+1)));
        }
    }

    public void OnBack()
    {
		// Disabled so the reward cannot be collected twice. ShowItems enables it again.
		m_okBtn.isEnabled = false;
        // Copied so the delayed credit uses this amount even after OnHide resets m_addGold to
        // zero.
        int tempNum = m_addGold;
        bool hasitem = m_getItemMap.Count > 0;
        if(m_getItemMap.Count > 0)
        {
            HudManager.Instance.PlayFlyItems(m_getItemMap.Keys.ToList(),m_froms,m_getItemMap.Values.ToList(),delegate()
            {
                Timer.AddDelayFunc(0.3f, delegate()
                {
                    Match3Application.Singleton.mCurGameState.ClosePopUpWindow(true, false);    
                });
            });
        }
        HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, m_goldFrom, m_addGold);
        Timer.AddDelayFunc(0.5f, delegate() { LocalUser.Current.Coins += tempNum; });
        // When there are items, the fly-items completion closes the popup instead.
        if (!hasitem)
            Timer.AddDelayFunc(1f, delegate() { Match3Application.Singleton.mCurGameState.ClosePopUpWindow(true, false); });
        
    }

    public static void AppendGold(int goldNum)
    {
        if(m_instance == null)
        {
            UIWindowManager.Singleton.CreateWindow<UINewItem>();
        }
        // Coins are subtracted here, and OnBack adds the same total back after 0.5 seconds. For
        // example, AppendGold(50) twice subtracts 100 and later credits 100.
        LocalUser.Current.Coins -= goldNum;
        // Only the first positive amount claims a slot. Later calls add to it, so the label shows
        // the running total, such as x100.
        if (m_instance.m_addGold == 0 && goldNum > 0)
        {
            m_instance.m_goldIndex = m_instance.m_freeIndex;
            m_instance.m_goldFrom = m_instance.m_items[m_instance.m_goldIndex];
            m_instance.m_freeIndex++;
        }
        m_instance.m_addGold += goldNum;
        UISprite spr = m_instance.m_items[m_instance.m_goldIndex].GetComponent<UISprite>();
        UILabel label = UIToolkits.FindComponent<UILabel>(spr.transform, "ItemNum");
        spr.spriteName = "BoxGold";
        label.text = "x" + m_instance.m_addGold;
    }

    public static void AppendItem(PurchasedItem item, int num,int timelimit=0)
    {
        if (m_instance == null)
        {
            UIWindowManager.Singleton.CreateWindow<UINewItem>();
        }
        if (m_instance.m_getItemMap.ContainsKey(item))
        {
            m_instance.m_getItemMap[item] += num;
        }
        else
        { 
            m_instance.m_getItemMap.Add(item, num);
            m_instance.m_itemIndexMap.Add(item, m_instance.m_freeIndex);
            m_instance.m_froms.Add(m_instance.m_items[m_instance.m_freeIndex]);
            m_instance.m_freeIndex++;
        }
        UISprite spr = m_instance.m_items[m_instance.m_itemIndexMap[item]].GetComponent<UISprite>();
        UILabel label = UIToolkits.FindComponent<UILabel>(spr.transform, "ItemNum");
        // Infinite-heart sprites are chosen by item name plus timelimit.
        if (item == PurchasedItem.Item_InfiniteHeart)
        {
            spr.spriteName = item.ToString()+timelimit.ToString();
        }
        else
            spr.spriteName = item.ToString();
        label.text = "x" + m_instance.m_getItemMap[item];
    }

    public override void OnHide()
    {
        base.OnHide();
        m_instance.m_froms.Clear();
        m_instance.m_goldFrom = null;
        m_instance.m_itemIndexMap.Clear();
        m_instance.m_addGold = 0;
        m_instance.m_freeIndex = 0;
        m_instance.m_getItemMap.Clear();
        // The callback is cleared after use, so it runs once per ShowItems.
        if (m_callback != null)
            m_callback();
        m_callback = null;
    }

    public static void ShowItems(Action callback)
    {
        if (m_instance == null)
        {
            UIWindowManager.Singleton.CreateWindow<UINewItem>();
        }
        m_instance.m_callback = callback;
        for (int i = 0; i < 8; i++)
        {
            m_instance.m_items[i].gameObject.SetActive(i < m_instance.m_freeIndex);
        }
        m_instance.m_okBtn.isEnabled = true;
        Match3Application.Singleton.mCurGameState.PopUpWindow(m_instance);
    }
}

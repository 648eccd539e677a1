/*
 * Runs the popup shown at a map blocker: it shows the star requirement and coin price for the
 * blocker at GlobalVars.CurBlockerIndex and up to three friend slots for unlock help. The player
 * can open it through friend approvals, an owned unlock item, coins, or the unlock button, and
 * every path ends in UnlockLevelAndGoToMap. OnShow loads the tip and calls RefreshBlocker, which
 * fills m_listmsg with the matching help messages; the ask button compares that list with the
 * required count, and unlocking marks each message in it as read.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;


public class UIBlocker : UIWindow
{
    private UILabel m_leftStar;
    private UILabel m_goldCost;
    private UILabel m_starCount;
    private UILabel m_dialogContent;
    private UILabel m_askLabel;
    private UIButton m_askbtn;
    private List<CloudMessageData> m_listmsg;
    private NumberDrawer m_goldcost;
    private UISprite m_dialogImg;
    /// <summary>
    /// Fixed slots Head1 to Head3; RefreshBlocker shows as many as the blocker requires.
    /// </summary>
    Transform[] m_socialHeads = new Transform[3];
    private Transform m_body;
    private Transform m_socialTrans;
    public override void OnCreate()
    {
        base.OnCreate();
        m_body = GetChildComponent<Transform>("StageBoard");
        m_body.gameObject.SetActive(true);
        for (int i = 0; i < 3; i++)
        {
            m_socialHeads[i] = m_body.FindComponent<Transform>("Head" + (i + 1));
        }
        m_leftStar = m_body.FindComponent<UILabel>("CollectLeftLabel");
        m_goldCost = m_body.FindComponent<UILabel>("CostGoldLabel");
        m_goldcost = m_body.FindComponent<NumberDrawer>("GoldCost");
        m_starCount = m_body.FindComponent<UILabel>("StarCountLabel");
        m_askLabel = m_body.FindComponent<UILabel>("AskBtnLabel");
        m_askbtn = m_body.FindComponent<UIButton>("AskBtn");
        // Starts empty so the ask button and unlock work before any online refresh has replaced
        // the list.
        m_listmsg = new List<CloudMessageData>();
        m_dialogContent = GetChildComponent<UILabel>("DialogContent");
        m_dialogImg = GetChildComponent<UISprite>("DialogImg");
        m_socialTrans = GetChildComponent<Transform>("HeadTrans");
        // Tips are loaded here so LoadTips can read them on each show.
        CapsConfig.Instance.LoadBlockerTips();
        AddChildComponentMouseClick("CollectMoreStar", () =>
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGetMoreStar>());
        });
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            mCurGameState.ClosePopUpWindow();
        });
        // Too few approvals opens the friend request window instead of unlocking.
        m_body.AddChildComponentMouseClick("AskBtn", () =>
        {
            if (m_listmsg.Count < CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockUser)
            {
                UIWindowManager.Singleton.CreateWindow<UIFriendsRequest>().ShowFriendRequestUI(1);
            }
            else
            {
                UnlockLevelAndGoToMap();
            }
        });
        m_body.AddChildComponentMouseClick("BuyBtn", () =>
        {
            GameUserItemManager.ItemEvent = "UnLockBlock";
            // An owned unlock item is used first; only when UseItem returns false is the coin
            // price charged, and too few coins opens the coin store.
            if (GameUserItemManager.Instance.UseItem(PurchasedItem.ItemPreGame_UnlockLevel, 1))
            {
                UnlockLevelAndGoToMap();
            }
            else
            {
                var price = CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel);
                if (LocalUser.Current.Coins >= price)
                {
                    PaymentManager.CoinsEvent = "MapGuide";
                    // Coins are taken and the purchase and use are logged before the unlock runs.
                    PaymentManager.GetInstance().ConsumeCoins(price);
                    if (GlobalVars.UseSFX)
                    {
                        AudioController.Play("Purchase");
                    }
                    TDGAItem.OnPurchase(PurchasedItem.ItemPreGame_UnlockLevel.ToString(), 1, price);
                    TDGAItem.OnUse(PurchasedItem.ItemPreGame_UnlockLevel.ToString(), 1);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddResourceEvent(GAResourceFlowType.Sink, "Coins", price, "Func", "UnlockBlocker");
                    }
                    UnlockLevelAndGoToMap();

                }
                else
                {
                    PaymentManager.GetInstance().CartType = "UIBlocker";
                    LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
                }
            }
        });
        m_body.AddChildComponentMouseClick("UnlockBtn", () =>
        {
            UnlockLevelAndGoToMap();
        });
    }

    /// <summary>
    /// Reports the reached stage to the TD account, marks the area tip as pending and saves that
    /// flag when the area's first stage check passes, then unlocks the blocker, refreshes portals,
    /// uploads user data, marks each help message read, uploads again and closes the popup.
    /// </summary>
    void UnlockLevelAndGoToMap()
    {
        if (GlobalVars.TDAccount != null)
        {
            GlobalVars.TDAccount.SetLevel(LocalUser.Current.StageAvailableCount);
        }
        // The check runs before UnlockBlocker changes map state.
        if (MapController.Instance.IsAreaFirstStage())
        {
            GlobalVars.NeedPlayArearTip = 1;
            DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
        }

        MapController.Instance.UnlockBlocker();
        MapController.Instance.RefreshPortals();
        CloudLoginManager.Instance.UploadUserData();
        foreach (var msg in m_listmsg)
        {
            msg.Read();
        }
        CloudLoginManager.Instance.UploadUserData();
        LoginState.Instance.ClosePopUpWindow();
    }




    public override void OnShow()
    {
        base.OnShow();
        LoadTips();

        RefreshBlocker();
    }

    /// <summary>
    /// Both the tip table and the entry for this blocker may be null; either leaves the previous
    /// image and text in place.
    /// </summary>
    private void LoadTips()
    {
        if (CapsConfig.BlockerTips != null)
        {
            var data = CapsConfig.BlockerTips[GlobalVars.CurBlockerIndex];
            if (data != null)
            {
                m_dialogImg.spriteName = data.Img;
                m_dialogContent.text = data.Content;
            }
        }
    }

    public void RefreshBlocker()
    {
        // The star label reads as total over requirement, such as 42/60.
        var totalstar = LocalUser.Current.TotalStar;
        m_leftStar.text = string.Format(Localization.Get("UIUnlockCollectStars"), CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar);
        m_goldCost.text = string.Format(Localization.Get("UIUnlockCostGold"), CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel));
        m_goldcost.SetNumberRapid(CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel));
        m_starCount.text = totalstar + "/" + CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar;
        // The friend-unlock section is hidden in offline mode, and the rest of the method is
        // skipped there.
        GetChildComponent<Transform>("UnLockForFacebook").gameObject.SetActive(!GameEnviroment.Instance.OffLineMode);
        if (!GameEnviroment.Instance.OffLineMode)
        {
            // The loading indicator is cleared only on a successful login; otherwise it stays and
            // the friend slots are not updated.
            WindowHelper.LoadingData(this, true, null);
            if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
            {
                WindowHelper.LoadingData(this, false, null);
                m_socialTrans.gameObject.SetActive(true);
                var unLockUserNum = CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockUser;
                m_askbtn.gameObject.SetActive(true);
                m_askbtn.isEnabled = true;
                // Only help approvals whose payload equals the current stage number as text count
                // toward this blocker.
                m_listmsg = CloudLoginManager.Instance.CurrentUser.Messages.Where(p => p.MsgType == KiiMsgType.AgreeUnLockHelp && p.MsgData == GlobalVars.CurStageNum.ToString()).ToList();
                if (m_listmsg.Count >= unLockUserNum)
                {
                    m_askLabel.text = Localization.Get("UnLockLevel");
                }
                else
                {
                    m_askLabel.text = Localization.Get("UnLockAsk");
                }
                for (int i = 0; i < 3; i++)
                {
                    var headtrans = m_socialHeads[i];
                    var name = headtrans.FindComponent<UILabel>("UserName");
                    var state = headtrans.FindComponent<UISprite>("State");
                    state.gameObject.SetActive(false);
                    name.gameObject.SetActive(false);
                    var btn = m_socialHeads[i].GetComponent<UIButton>();
                    var head = headtrans.GetComponent<SocialHeadTexture>();
                    if (i < unLockUserNum)
                    {
                        // Shifts the slot row 75 units per unused slot to center it: one required
                        // slot gives 150, two give 75, three give 0.
                        m_socialTrans.LocalPositionX((3-unLockUserNum) * 75);
                        m_socialHeads[i].gameObject.SetActive(true);
                        // Slots with a received approval show that friend's head and name with an
                        // enabled button; the rest hide the image and disable the button.
                        if (m_listmsg.Count > i)
                        {
                            var user = CloudStore.Instance.GetFriend(m_listmsg[i].FromUserId);
                            head.TryDisplayHead(user.HeadUrl);
                            state.gameObject.SetActive(true);
                            name.gameObject.SetActive(true);
                            name.text = user.DisplayName;
                            btn.isEnabled = true;
                        }
                        else
                        {
                            head.HideImg();
                            btn.isEnabled = false;
                        }
                    }
                    else
                    {
                        m_socialHeads[i].gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}

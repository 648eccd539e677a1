/*
 * Runs the purchase dialog for the item held in GlobalVars.UsingItem. On show it looks that item
 * up in the item config and fills in the labels, including a three-pack priced at 85 percent. The
 * buy buttons set the count and the coin cost, then OnBuy charges the coins. If the charge
 * succeeds, it logs analytics, adds the items to the inventory, selects the item in the game's
 * bottom bar and closes. If it fails, it sends the player to the coin store. m_canPopStore decides
 * whether the dialog closes through the game state's popup stack or with a plain HideWindow.
 */
using UnityEngine;

public class UIGetItem : UIWindow
{
    private UILabel m_needGold;
    private UILabel m_itemNum;
    private UILabel m_itemName;
    private UILabel m_itemDes;
    private UILabel m_old3Gold;
    private UILabel m_now3Gold;
    private UISprite m_dark;
    /// <summary>
    /// Total coin cost of the pending purchase; each buy-button handler sets it just before calling
    /// OnBuy, which charges and reports this value.
    /// </summary>
    private int m_useGold;
    private int m_buycount = 1;
    private GameItem m_buyItem;
    /// <summary>
    /// True only when this window was the game state's current popup once its show effect ended;
    /// cleared again in OnHide.
    /// </summary>
    private bool m_canPopStore;

    public override void OnCreate()
    {
        base.OnCreate();
        m_needGold = GetChildComponent<UILabel>("NeedGold");
        m_old3Gold = GetChildComponent<UILabel>("PriceOld");
        m_now3Gold = GetChildComponent<UILabel>("PriceNow");
        m_itemNum = GetChildComponent<UILabel>("ItemNum");
        m_itemName = GetChildComponent<UILabel>("ItemName");
        m_itemDes = GetChildComponent<UILabel>("ItemDes");
        m_dark = GetChildComponent<UISprite>("Dark");
        AddChildComponentMouseClick("Buy1Btn", () =>
        {
            m_buycount = 1;
            // A single item costs exactly its configured unit price.
            m_useGold = m_buycount * m_buyItem.Price;
            OnBuy();
        });
        AddChildComponentMouseClick("Buy3Btn", () =>
        {
            m_buycount = 3;
            // Multiplication runs before the integer division, so a unit price of 10 gives
            // 3*10*85/100 = 2550/100 = 25, truncated. This matches the PriceNow label built in
            // RefreshItem.
            m_useGold = m_buycount * m_buyItem.Price * 85 / 100;
            OnBuy();
        });
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            // A window opened as a popup must be closed through the game state so its popup
            // handling is undone; otherwise it just hides.
            if (m_canPopStore)
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            }
            else
            {
                HideWindow();
            }
        });
    }

    public void ShowItems()
    {
        // The dark backdrop is turned on here and turned off again in OnHide.
        m_dark.gameObject.SetActive(true);
        ShowWindow();
    }

    private void RefreshItem()
    {
        // Indexes the config by the integer value of UsingItem, so that value must be set before
        // the window is shown. The count resets to 1 on each show.
        m_buyItem = CapsConfig.GameItems[TypeExtend.ToInt(GlobalVars.UsingItem)];
        m_buycount = 1;
        GetChildComponent<UISprite>("ItemIcon").spriteName = m_buyItem.Item.ToString();
        // The name key uses the item's numeric enum value, while the description key and icon
        // sprite use its enum name.
        m_itemName.text = Localization.Get("ItemName" + TypeExtend.ToInt(m_buyItem.Item));
        m_itemDes.text = Localization.Get("Intro_" + m_buyItem.Item.ToString());
        m_itemNum.text = m_buycount.ToString();
        m_needGold.text = m_buyItem.Price.ToString();
        m_old3Gold.text = (m_buyItem.Price * 3).ToString();
        m_now3Gold.text = (m_buyItem.Price * 3 * 85 / 100).ToString();
    }

    public override void OnShow()
    {
        base.OnShow();
        RefreshItem();
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
        // Checked after the show effect finishes, by which point the game state has registered the
        // current popup.
        if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() is UIGetItem)
        {
            m_canPopStore = true;
        }
        else
        {
            m_canPopStore = false;
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        // Resetting here keeps a later non-popup showing from inheriting the popup close path.
        m_canPopStore = false;
        m_dark.gameObject.SetActive(false);
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
    }

    private void OnBuy()
    {
        // ConsumeCoins reports whether the coins were spent; the false branch below handles too
        // few coins.
        if (PaymentManager.GetInstance().ConsumeCoins(m_useGold))
        {
            if (GlobalVars.UseSFX)
            {
                AudioController.Play("Purchase");
            }
            if (GameEnviroment.Instance.EnableGA)
            {
                // Analytics split by flow: normal or map, riddle or riddle screen, and every other
                // flow. Any other flow is treated as a challenge and also adds the cost to the
                // challenge's coin tally.
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.Map)
                {
                    var stageCount = GlobalVars.CurStageNum + "Stage";
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Item:GameBuy" + m_buycount + GlobalVars.UsingItem, m_useGold);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByItem:" + GlobalVars.UsingItem, m_useGold);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByStage:" + stageCount, m_useGold);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", m_useGold, "InGame", GlobalVars.UsingItem.ToString());
                    // Underscores are stripped from the item name to form the resource currency
                    // name.
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, GlobalVars.UsingItem.ToString().Replace("_", ""), m_buycount, "Purchase", "GamePurchase");
                }
                else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle || GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
                {
                    var stageCount = RiddleManager.Singleton.GetCurrentRiddleId() + "Stage";
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Item:RiddleBuy" + m_buycount + GlobalVars.UsingItem, m_useGold);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Riddle:BuyItem:" + GlobalVars.UsingItem, m_useGold);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Riddle:BuyItemInStage:" + stageCount, m_useGold);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", m_useGold, "InRiddle", GlobalVars.UsingItem.ToString());
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, GlobalVars.UsingItem.ToString().Replace("_", ""), m_buycount, "Purchase", "RiddlePurchase");
                }
                else 
                {
                    ChallengeManager.CostCoinsInChallenge += m_useGold;
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Item:ChallengeBuy" + m_buycount + GlobalVars.UsingItem, m_useGold);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItem" + GlobalVars.UsingItem, m_useGold);
                    // Challenge progress is offset by one, so progress 0 is reported as stage 1.
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItemInStage" + (ChallengeManager.CurrChallengeProgress + 1), m_useGold);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", m_useGold, "InChallenge", GlobalVars.UsingItem.ToString());
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, GlobalVars.UsingItem.ToString().Replace("_", ""), m_buycount, "Purchase", "ChallengePurchase");
                }
            }
            // Inventory is credited only after the coins were consumed.
            GameUserItemManager.Instance.AddItem(GlobalVars.UsingItem, m_buycount);
            // This call receives the count and the unit price, not m_useGold.
            TDGAItem.OnPurchase(GlobalVars.UsingItem.ToString(), m_buycount, m_buyItem.Price);

            // Only active gameplay flows refresh the bottom bar; Map and RiddleScreen skip it. For
            // the six in-game items listed below, the bar then selects the bought item for
            // immediate use.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
                || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
                || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                switch (GlobalVars.UsingItem)
                {
                    case PurchasedItem.ItemInGame_Resort:
                    case PurchasedItem.ItemInGame_Hammer:
                    case PurchasedItem.ItemInGame_ChocoStoper:
                    case PurchasedItem.ItemInGame_TimeStoper:
                    case PurchasedItem.ItemInGame_Exchange:
                    case PurchasedItem.ItemInGame_Rainbow:
                        {
                            var game = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
                            game.UpdateItemButtons();
                            game.ChooseUseItem(GlobalVars.UsingItem);
                        }
                        break;
                }
            }
            // Uses the same close rule as the close button.
            if (m_canPopStore)
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            }
            else
            {
                HideWindow();
            }
        }
        else
        {
            // Reached when ConsumeCoins returned false.
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("OpenShop:NotEnoughMoney");
            }
            // As a popup, the dialog opens the coin tab of the store in whichever state is active;
            // the Game state passes an extra true argument.
            if (m_canPopStore)
            {
                if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
                {
                    GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
                }
                else
                {
                    LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
                }
            }
            else
            {
                // Otherwise the dialog hides first and shows the confirm box once hiding
                // completes. Both callbacks close the current popup, and the second one also
                // switches the store to its coin tab.
                HideWindow(delegate
                    {
                        UIMessageBox.ShowConfirm(Localization.Get("BuyGoldConfirm"), true, () =>
                            {
                                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                            }, () =>
                            {
                                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                                UIWindowManager.Singleton.GetUIWindow<UIStore>().SetTab(UIStore.StoreTab.COIN);
                            }, Localization.Get("Cancel"), Localization.Get("Confirm"), "UIMessageTitle");
                    });
            }
        }
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        // Clearing the selection means the next showing needs UsingItem set again before
        // RefreshItem reads it.
        GlobalVars.UsingItem = PurchasedItem.None;
    }
}

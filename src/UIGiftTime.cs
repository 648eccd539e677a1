using System;
using UnityEngine;

/// <summary>
/// The time bag (a gift bag of coins on sale for a day, DB "TimeBag" / "TimeBagExpireDate"): its coins, price and
/// time left; buying goes through the store's gift bag purchase. When it pops up for the first time (m_flyTime),
/// closing it sends the bag flying to the HUD's gift button, where it waits.
/// </summary>
public class UIGiftTime : UIWindow
{
    public static bool m_flyTime;
    public static GiftBag timeBag;

    UILabel m_countDown;
    DateTime m_expireDate;

    public override void OnCreate()
    {
        base.OnCreate();
        m_countDown = GetChildComponent<UILabel>("CountDown");
        AddChildComponentMouseClick("BuyBtn", () =>
        {
            GiftBag bag = timeBag;
            mCurGameState.ClosePopUpWindow();
            UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(bag.Id);
        });
        AddChildComponentMouseClick("CloseBtn", () => mCurGameState.ClosePopUpWindow());
    }

    public override void OnShow()
    {
        base.OnShow();
        m_expireDate = new DateTime(DB.GetLong("TimeBagExpireDate", GlobalVars.TimeNow.AddDays(1.0).Ticks));
        GetChildComponent<UILabel>("CoinsNum").text = timeBag.Rewards.Items[0].Value.ToString();
        PaymentManager.PaymentSubItem subItem = PaymentManager.GetInstance().GetPaymentSubItem(timeBag.PayIndex);
        GetChildComponent<UILabel>("PriceLabel").text = subItem != null ? subItem.PriceStr : string.Format(Localization.Get("PriceFormat"), timeBag.PayPrice);
        OnUpdate();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        long left;
        bool running;
        m_countDown.text = StringHelper.GetTimeCountDownString(GlobalVars.TimeNow, m_expireDate, out left, out running);
    }

    public override void OnHide()
    {
        base.OnHide();
        if (!m_flyTime || HudManager.Instance == null)
            return;
        m_flyTime = false;
        Camera cam = GlobalVars.cameraUI.GetComponent<Camera>();
        UISprite target = HudManager.Instance.GetChildComponent<UISprite>("GiftBagBtn");
        HudManager.Instance.PlayFlyEffect(GetChildComponent<UISprite>("BagImg").spriteName, EffectSprite.UIBoardSpriteOnUI, target,
            UIToolkits.GetUIObjectScreenPos(GetChildComponent<Transform>("BagImg"), cam), UIToolkits.GetUIObjectScreenPos(target.transform, cam), 1);
    }
}

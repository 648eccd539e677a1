/*
 * Shows the fixed gift bag with id 3 in its own popup, with up to three reward slots and its
 * prices. The OK button buys that bag through UIStore and closes the popup from the purchase
 * callback; the close button only closes the popup.
 */
using System.Linq;
using UnityEngine;

public class UIGiftBag : UIWindow
{
	private UILabel m_priceOld;

	private UILabel m_priceNow;

	private UILabel m_price;

	public override void OnCreate()
	{
		base.OnCreate();
		m_priceOld = GetChildComponent<UILabel>("PriceOld");
		m_priceNow = GetChildComponent<UILabel>("PriceNow");
		m_price = GetChildComponent<UILabel>("PriceTxt");
		AddChildComponentMouseClick("OKBtn", delegate
		{
			UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(3, delegate
			{
				// Closing is delayed by 0.01 seconds through Timer instead of happening directly
				// inside the purchase callback.
				Timer.AddDelayFunc(0.01f, delegate
				{
					LoginState.Instance.ClosePopUpWindow(true, false);
				});
			});
		});
		AddChildComponentMouseClick("CloseBtn", delegate
		{
			LoginState.Instance.ClosePopUpWindow(true, false);
		});
	}

	public override void OnShow()
	{
		base.OnShow();
		GiftBag giftBag = CapsConfig.GiftBags.FirstOrDefault((GiftBag p) => p.Id == 3);
		Transform childComponent = GetChildComponent<Transform>("ItemTrans");
		// Fills three item slots; slots past the reward count are hidden.
		for (int i = 0; i < 3; i++)
		{
			Transform transform = UIToolkits.FindComponent<Transform>(childComponent, "Item" + (i + 1));
			if (giftBag.Rewards.Items.Count > i)
			{
				transform.gameObject.SetActive(true);
				UIToolkits.FindComponent<UISprite>(transform, "ItemImg").spriteName = giftBag.Rewards.Items[i].ItemId.ToString();
				Transform transform2 = UIToolkits.FindComponent<Transform>(transform, "TimeLimited");
				UILabel uILabel = UI_Extensions.FindChild<UILabel>(transform, "ItemNum");
				transform2.gameObject.SetActive(giftBag.Rewards.Items[i].TimeLimit > 0);
				uILabel.text = giftBag.Rewards.Items[i].Value.ToString();
			}
			else
			{
				transform.gameObject.SetActive(false);
			}
		}
		m_priceOld.text = string.Format(Localization.Get("PriceFormat"), giftBag.Price);
		m_priceNow.text = string.Format(Localization.Get("PriceFormat"), giftBag.PayPrice);
		// Shows Price divided by PayPrice as a whole percentage; a price of 10 and a pay price of
		// 5 give 2, shown as 200%.
		GetChildComponent<UILabel>("SaleTxt1").text = (giftBag.Price / giftBag.PayPrice).ToString("P0");
		m_price.text = string.Format(Localization.Get("PriceFormat"), giftBag.PayPrice);
	}
}

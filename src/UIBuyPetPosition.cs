/// <summary>
/// Unlocks one more pet position for the challenge (PetManager.UnlockPetPosition) for coins: the price of position
/// n is the n-th of CapsConfig's PetPositionPrice. Without the coins, the store opens.
/// </summary>
public class UIBuyPetPosition : UIWindow
{
    int m_price;

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("BuyBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
            PaymentManager.CoinsEvent = "PetPosition";
            if (PaymentManager.GetInstance().ConsumeCoins(m_price))
            {
                PetManager.Singleton.UnlockPetPosition();
            }
            else
            {
                PaymentManager.GetInstance().CartType = "UIBuyPetPosition";
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
        });
        AddChildComponentMouseClick("CloseBtn", () => LoginState.Instance.ClosePopUpWindow());
    }

    public void BuyPosition(int position)
    {
        int[] prices = CapsConfig.ParseStringToIntArray(new ConfigOperator("CapsConfig").GetStringValue("PetPositionPrice"));
        m_price = prices[position - 1];
        GetChildComponent<UILabel>("PriceLabel").text = m_price.ToString();
        GetChildComponent<UILabel>("MessageLabel").text = string.Format(Localization.Get("BuyPetPosition"), m_price);
        LoginState.Instance.PopUpSubWindow(this);
    }
}

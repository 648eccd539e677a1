using UnityEngine;
#if UNITY_IOS && !UNITY_EDITOR
using AOT;
#endif

public class WeChatBinding:MBSingleton<WeChatBinding>,PayImplement
{
    public void AddProduct(string productID)
    {
    }

    public PayImplementState GetInitState()
    {
        return default(PayImplementState);
    }

    public string GetProductPrice(string productID)
    {
        return string.Empty;
    }

    public void InitPayment()
    {
    }

    void PayImplement.RestorePurchases()
    {
    }

    public bool IsShowWaitUI()
    {
        return false;
    }

    public void Purchase(string productID, PurchaseMethod payType = PurchaseMethod.None, string sdkPayType = "")
    {
    }

    void PayImplement.RenewSubscriptions()
    {

    }
}

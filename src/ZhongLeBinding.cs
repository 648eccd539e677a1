/*
 * Provides a PayImplement as an MBSingleton whose methods take no payment action: initialisation
 * reports success, the wait UI is requested, prices are empty, and purchase, restore and renewal
 * do nothing.
 */
using UnityEngine;

public class ZhongLeBinding:MBSingleton<ZhongLeBinding>,PayImplement
{
    public void AddProduct(string productID)
    {
    }

    public void RenewSubscriptions()
    {
    }

    public PayImplementState GetInitState()
    {
        return PayImplementState.InitSuccess;
    }

    public string GetProductPrice(string productID)
    {
        return string.Empty;
    }

    public void InitPayment()
    {
    }

    public bool IsShowWaitUI()
    {
        return true;
    }

    void PayImplement.Purchase(string productID, PurchaseMethod payType, string sdkPayType)
    {
    }

    void PayImplement.RestorePurchases()
    {
    }
}

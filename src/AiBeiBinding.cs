/*
 * Meets the PayImplement contract without any payment behaviour: it reports initialisation as
 * successful, asks for the wait UI, gives an empty price and does nothing on purchase, restore or
 * renewal.
 */
using UnityEngine;

using com.ms.iface;
using com.yifu;
using com.ms.win;
using com.utils;



public class AiBeiBinding : MonoBehaviour, PayImplement
{

    public void AddProduct(string productID)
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

    public void Purchase(string productID, PurchaseMethod payType, string sdkPayType)
    {
    }

    void PayImplement.RestorePurchases()
    {
    }

    void PayImplement.RenewSubscriptions()
    {
    }

}

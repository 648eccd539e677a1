/*
 * Implements PayImplement without any purchasing: it reports initialization success at once, asks
 * for the wait UI, logs on its payment calls and returns an empty price.
 */
using UnityEngine;

public class TestPayImplement : PayImplement
{
    public TestPayImplement()
    {
    }

    public void InitPayment()
    {
        Debug.Log("Paying in test payment");
    }

    public bool IsShowWaitUI()
    {
        Debug.Log("Paying in test payment");
        return true;
    }

    string PayImplement.GetProductPrice(string productID)
    {
        return string.Empty;
    }

    void PayImplement.AddProduct(string productID)
    {
    }

    void PayImplement.Purchase(string productID, PurchaseMethod payType, string sdkPayType)
    {
        Debug.Log("Paying in test payment");
    }

    /// <summary>
    /// Returns InitSuccess with no setup step behind it.
    /// </summary>
    public PayImplementState GetInitState()
    {
        return PayImplementState.InitSuccess;
    }

    void PayImplement.RestorePurchases()
    {
    }

    void PayImplement.RenewSubscriptions()
    {
    }
}

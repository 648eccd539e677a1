/*
 * Bridges payments between PaymentManager and handlers assigned from outside through delegates.
 * Purchase passes the product id to OnWPPay, and the outside side reports back through OnPaySuc,
 * OnPayFailed or OnPayCanceled, which forward to PaymentManager or close the wait window.
 * SDK_Inited marks the payment SDK as ready only on success.
 */
using System;

public class WP_MGBinding : PayImplement
{
    /// <summary>
    /// Every constructor call replaces this, so GetInstance returns the most recently built object,
    /// not necessarily the one it created itself.
    /// </summary>
    private static WP_MGBinding _instance;

    public WP_MGBinding()
    {
        _instance = this;
    }

    public Action<string> ShowAds;

    public Action HideAds;

    public Action ShowScoreWall;

    public Action<string> OnWPPay;

    public static WP_MGBinding GetInstance()
    {
        if (_instance == null)
        {
            _instance = new WP_MGBinding();
        }
        return _instance;
    }

    void PayImplement.AddProduct(string productID)
    {
    }

    void PayImplement.InitPayment()
    {
        PaymentManager.GetInstance().PayingMethod = PurchaseMethod.WP_MG;
    }

    void PayImplement.Purchase(string productID, PurchaseMethod payType, string sdkPayType)
    {
        // OnWPPay must be assigned before any purchase, since invoking a null delegate throws
        // NullReferenceException.
        OnWPPay.Invoke(productID);
    }

    string PayImplement.GetProductPrice(string productID)
    {
        return string.Empty;
    }

    bool PayImplement.IsShowWaitUI()
    {
        return true;
    }

    void PayImplement.RestorePurchases()
    {
    }

    public void OnPaySuc(string productID)
    {
        PaymentManager.GetInstance().OnPurchased(productID, string.Empty);
    }

    public void OnPayFailed()
    {
        PaymentManager.GetInstance().OnPurchaseFailed(string.Empty, string.Empty);
    }

    public void OnPayCanceled()
    {
        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
    }

    #region PaymentFramework_Interface

    public PayImplementState GetInitState()
    {
        return PayImplementState.InitSuccess;
    }

    void PayImplement.RenewSubscriptions()
    {
    }

    #endregion PaymentFramework_Interface

    public void SDK_Inited(bool suc)
    {
        if (suc)
        {
            PaymentManager.GetInstance().InitPaymentSDKResult = true;
        }
    }
}

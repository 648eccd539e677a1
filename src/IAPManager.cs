/*
 * Wraps Unity IAP as a PayImplement backend for PaymentManager. The constructor creates the
 * configuration builder, AddProduct registers product IDs on it, and InitPayment hands it to
 * UnityPurchasing, which answers through OnInitialized or OnInitializeFailed. Once the store
 * controller and extension provider are stored, Purchase and RestorePurchases can run. Purchase
 * outcomes come back through ProcessPurchase and OnPurchaseFailed, which forward product IDs and
 * receipts to PaymentManager. RenewSubscriptions refreshes the Apple app receipt, validates it
 * locally and passes subscription dates on.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

using UnityEngine.Purchasing.Security;

public class IAPManager : IStoreListener, PayImplement
{
    public static Action<string, string, string> verifySuccess;
    public static Action verifyFailed;

    private IStoreController controller;
    private IExtensionProvider extensions;
    private ConfigurationBuilder builder;

    private string m_subscriptionReceipt;

    public IAPManager()
    {
        //建立一個新的內購配置
        this.builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        PaymentManager.GetInstance().PayingMethod = PurchaseMethod.Unity_IAP;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Storing both references makes IsInitialized true, and Purchase, RestorePurchases,
        // GetProductPrice and RenewSubscriptions all depend on them.
        this.controller = controller;
        this.extensions = extensions;
        PaymentManager.GetInstance().InitPaymentSDKResult = true;
        PaymentManager.GetInstance().OnInitSucceed();
        Debug.Log("Init succeed with " + controller.products.all.Length + " products");
    }

    /// <summary>
    /// Asks Apple to refresh the app receipt, then validates it locally against the Apple tangle
    /// data and the app identifier. Every product receipt inside is logged, but only Apple receipts
    /// whose expiration year is after 2016 pass their expiration and cancellation dates to
    /// PaymentManager. It needs OnInitialized to have run, because it uses the stored extension
    /// provider.
    /// </summary>
    public void RenewSubscriptions()
    {
        var appleExtensions = extensions.GetExtension<IAppleExtensions>();
        appleExtensions.RefreshAppReceipt(delegate(string receiptData)
        {
            Console.WriteLine(receiptData);
            var validator = new CrossPlatformValidator(null, AppleTangle.Data(), Application.identifier);
            var result = validator.Validate(receiptData);
            Debug.Log("Receipt is valid. Contents:");
            foreach (IPurchaseReceipt productReceipt in result)
            {
                Debug.Log(productReceipt.productID);
                Debug.Log(productReceipt.purchaseDate);
                Debug.Log(productReceipt.transactionID);

                var apple = productReceipt as AppleInAppPurchaseReceipt;
                if (apple != null)
                {
                    Debug.Log(apple.originalTransactionIdentifier);
                    Debug.Log(apple.subscriptionExpirationDate);
                    Debug.Log(apple.cancellationDate);
                    Debug.Log(apple.quantity);

                    if (apple.subscriptionExpirationDate.Year > 2016)
                    {
                        PaymentManager.GetInstance().OnUpdateSubscriptionDate(apple.subscriptionExpirationDate, apple.cancellationDate);
                    }
                }
            }
        }, delegate
        {
        });
    }

    /// <summary>
    /// Only logs. PaymentManager is not told, and controller stays null, so IsInitialized stays
    /// false.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Init failed, reason = " + error);
    }

    /// <summary>
    /// Reports the delivered product ID and its receipt to PaymentManager. It then returns
    /// Complete, so Unity IAP treats the transaction as finished and does not deliver it again.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        bool valid = true;
        if (valid)
        {
            PaymentManager.GetInstance().OnPurchased(e.purchasedProduct.definition.id,e.purchasedProduct.receipt);
        }
        else
        {
            PaymentManager.GetInstance().OnPurchaseFailed(e.purchasedProduct.definition.id, string.Empty);
            if (verifyFailed != null)
            {
                verifyFailed();
            }
        }
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// A user cancellation goes to OnPurchaseCanceled. Any other reason is reported as a failure
    /// with an empty receipt and also raises verifyFailed when a handler is attached.
    /// </summary>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        Debug.Log("Purchase failed " + p);
        if (p == PurchaseFailureReason.UserCancelled)
        {
            PaymentManager.GetInstance().OnPurchaseCanceled();
        }
        else
        {
            PaymentManager.GetInstance().OnPurchaseFailed(i.definition.id, string.Empty);
            if (verifyFailed != null)
            {
                verifyFailed();
            }
        }
    }

    private bool IsInitialized()
    {
        return controller != null && extensions != null;
    }

    /// <summary>
    /// Needs initialization to be complete: controller is null before OnInitialized, and WithID
    /// returns null for an ID the store does not know.
    /// </summary>
    string PayImplement.GetProductPrice(string productID)
    {
        return controller.products.WithID(productID).metadata.localizedPriceString;
    }

    /// <summary>
    /// Tells the caller whether a waiting UI should be shown during payment: never on Android, and
    /// on every other platform.
    /// </summary>
    bool PayImplement.IsShowWaitUI()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Every product is registered as Consumable. Call this before InitPayment, which passes this
    /// builder to UnityPurchasing.Initialize.
    /// </summary>
    void PayImplement.AddProduct(string productID)
    {
        builder.AddProduct(productID, ProductType.Consumable);
    }

    void PayImplement.InitPayment()
    {
        UnityPurchasing.Initialize(this, builder);
    }

    public PayImplementState GetInitState()
    {
        return PayImplementState.InitSuccess;
    }

    void PayImplement.RenewSubscriptions()
    {
        RenewSubscriptions();
    }

    /// <summary>
    /// Starts an asynchronous purchase whose outcome arrives later through ProcessPurchase or
    /// OnPurchaseFailed. If the manager is not initialized, or the product is missing or
    /// unavailable, it only logs, and neither callback runs.
    /// </summary>
    void PayImplement.Purchase(string productId, PurchaseMethod payType, string sdkPayType)
    {
        if (IsInitialized())
        {
            Product product = controller.products.WithID(productId);
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                controller.InitiatePurchase(product, "developmentPayInfo");
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    void PayImplement.RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // 由于商店苹果支持所有产品的全面恢复升级。 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");
            var apple = extensions.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions(
                (result) =>
                {
                    Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }
}

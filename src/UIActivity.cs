/*
 * A pop-up window with cancel and confirm buttons; it logs an analytics event each time it is
 * shown.
 */
using UnityEngine;

public class UIActivity : UIWindow
{    
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
        // Confirm closes this pop-up, tags the purchase cart as coming from this window, opens the
        // store on the coin tab, and logs the click.
        AddChildComponentMouseClick("OKBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
            PaymentManager.GetInstance().CartType = "UIActivity";
            LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ShowSaleActivityClick");
            
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ShowSaleActivity");
    }
}

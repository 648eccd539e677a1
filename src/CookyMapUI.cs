/*
 * Chooses what the map screen shows for a move: a queued pop-up window, or else a one-time gift
 * bag offer, a pending Facebook coin grant and the parameterless pop-up check.
 */
using UnityEngine;
using Holoville.HOTween;
using GameAnalyticsSDK.Wrapper;

public class CookyMapUI : MapUI {
	private bool m_checkedGiftBagPop;

	public override void CheckPopUpWindow(MapController.MoveFlow moveToType) {
		// A queued window pops only outside the map tutorial, at a move's start, with no window
		// already open, and only one per call.
		if(!GlobalVars.InMapFTUE && GlobalVars.InMapNeedPopWindowQueue.Count > 0 && moveToType == MapController.MoveFlow.START && LoginState.Instance.GetPopUpWindow() == null){

			LoginState.Instance.PopUpWindow(GlobalVars.InMapNeedPopWindowQueue.Dequeue());
		} else {
			// The flag makes the gift bag check run at most once per instance.
			if(!m_checkedGiftBagPop) {
				m_checkedGiftBagPop = true;
				if(FtueManager.Instance == null || !FtueManager.Instance.HasFtue()){
					if(LocalUser.Current.StageAvailableCount > 1){
						int currentDay = 0;
						// The gift bag shows only when no daily reward can be claimed.
						if(!LocalUser.Current.CanGetDailyReward (out currentDay)) {
							UIGift.analyticsPosition = "Login";
							UIGift.PopGitBag(-1,false,true,true);
						}
					}
				}
			}
			if(GlobalVars.GiveFacebookGold > 0 && SocialLoginManager.Instance.HasCreatedSocialLoginAdapter() && SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Success) {
				Debug.Log("give facebook 100 gold");
				PaymentManager.CoinsEvent = "Facebook";
				int gold = GlobalVars.GiveFacebookGold;
				PaymentManager.GetInstance().AddCoins(gold, true);
				// Zeroing it stops a later call from granting the coins again.
				GlobalVars.GiveFacebookGold = 0;
				if(GameEnviroment.Instance.EnableGA){
					GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source,"Coins",gold,"Func","BindToFacebook");
					GA_Wrapper.AddDesignEvent("GetFreeCoins:Connect To Facebook",(float)gold);
				}
				TDGAVirtualCurrency.OnReward (100d, "BindToFacebook");
			}
			CheckPopUpWindow();
		}
	}
}

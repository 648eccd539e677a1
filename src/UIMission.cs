/*
 * Mission popup window. OnShow calls Refresh, which fills the title, description, icon, up to two
 * reward slots, the progress bar and the OK label from MissionManager's current mission. The OK
 * button branches on mission state: it closes, claims the reward, reopens the riddle, or jumps to
 * the mission's target screen. Claiming sums the gold and pet point rewards into fields, schedules
 * the delayed grants, plays a fly effect per slot and locks the buttons. FlyEffectEnd runs once
 * per claim: it unlocks the buttons, starts the next mission, uploads user data and refreshes
 * between two tween stages.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class UIMission : UIWindow
{
	UILabel m_missionTitle;
	UILabel m_missionContent;
	UILabel m_missionDiscribe;
	UniIcon m_missionIcon;
	/// <summary>
	/// Slot transforms "Reward0" and "Reward1" filled in OnCreate; slot i shows reward entry i, so
	/// rewards past the second are neither displayed nor animated.
	/// </summary>
	List<Transform> m_rewards = new List<Transform>();
	GameRewards m_missionRewards;
	Transform m_reward0;
	Transform m_reward1;
	/// <summary>
	/// Sum of gold over the claimed mission's rewards, zeroed before GetMissionRewards adds to it
	/// and then passed to the gold fly effect; m_CPWhenGetReward does the same for pet points.
	/// </summary>
	int m_goldWhenGetReward;
	int m_CPWhenGetReward;
	UIButton m_okBtn;
	UIButton m_cancelBtn;
	Transform m_rewardTrans;
	Transform m_missionFinishTrans;
	Transform m_missionBoard;
	UILabel m_finishContent;
	UISprite m_background;

	public UIMission()
	{

	}

	public override void OnCreate()
	{
		base.OnCreate();
		m_missionTitle = this.GetChildComponent<UILabel>("MissionTitle");
		m_missionContent = this.GetChildComponent<UILabel>("MissionContent");
		m_missionDiscribe = this.GetChildComponent<UILabel>("MissionDiscribe");
		m_missionIcon = this.GetChildComponent<UniIcon>("MissionIcon");
		m_okBtn = this.GetChildComponent<UIButton>("OKBtn");
		m_cancelBtn = this.GetChildComponent<UIButton>("CancelBtn");
		m_rewardTrans = this.GetChildComponent<Transform>("RewardBoard");
		m_missionFinishTrans = this.GetChildComponent<Transform>("MissionFinishPic");
		m_missionBoard = this.GetChildComponent<Transform>("MissionBoard");
		m_finishContent = this.GetChildComponent<UILabel>("FinishContent");
		m_background = this.GetChildComponent<UISprite>("Background");
		for(int i = 0; i < 2; i ++)
		{
			m_rewards.Add(this.GetChildComponent<Transform>("Reward" + i));
		}
		AddChildComponentMouseClick("CancelBtn",delegate(){
			LoginState.Instance.ClosePopUpWindow(true,false);
		});
		AddChildComponentMouseClick("OKBtn",delegate()
		{
			// Order of checks matters: no mission left closes the popup, a met target claims, a
			// riddle mission reopens the riddle, and anything else jumps or just closes.
			if(MissionManager.Instance.MissionAvailable() == false)
			{
				LoginState.Instance.ClosePopUpWindow(true,false);
				return;
			}
			if(MissionManager.Instance.GetCurMissionProgress() >= MissionManager.Instance.GetCurMissionTargetProgress())
			{
				// Claiming needs a connection; without one a localized notice is shown and the
				// claim stops before any state changes, so the button can be pressed again.
				if(Application.internetReachability == NetworkReachability.NotReachable)
				{
					InGameNoticeManager.Instance.AddNotice(Localization.Get("NoticeNeedInternet"),1.5f);
					return;
				}
				else
				{
					// Both totals must be zeroed here because GetMissionRewards only adds to them
					// and the fields persist from earlier claims.
					m_goldWhenGetReward = 0;
					m_CPWhenGetReward = 0;
					m_missionRewards = MissionManager.Instance.GetCurMissionReward();
					GetMissionRewards(m_missionRewards);
					if(GameEnviroment.Instance.EnableGA)
					{
						// Example: mission ID 7 is sent as "Mission:007".
						GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Mission:" + string.Format("{0:D3}",MissionManager.Instance.GetCurMissionID()));
					}
					ShowFlash();
					// Buttons stay disabled and the background collider stays widened until
					// FlyEffectEnd resets them.
					m_okBtn.isEnabled = false;
					m_cancelBtn.isEnabled = false;
					m_background.GetComponent<BoxCollider>().size = new Vector3(2048f,2048f,0);
					// Only the first Item reward gets FlyEffectEnd as its callback, so it runs
					// once; when no item flies, the check after the loop schedules it with a delay
					// of 2 instead.
					bool isFlyItem = false;
					for(int i = 0; i < m_rewards.Count && i < m_missionRewards.Items.Count; i ++)
					{
						if(m_missionRewards.Items[i].Type == GameRewardType.Item)
						{
							HudManager.Instance.PlayFlyItem((PurchasedItem)m_missionRewards.Items[i].ItemId,m_rewards[i],m_missionRewards.Items[i].Value,isFlyItem ? null : FlyEffectEnd);
							isFlyItem = true;
						}
						else if(m_missionRewards.Items[i].Type == GameRewardType.PetPoint)
						{
							// Passes the combined pet point total rather than this entry's own
							// value; the gold branch does the same with the gold total.
							HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint,m_rewards[i],m_CPWhenGetReward);
						}
						else if(m_missionRewards.Items[i].Type == GameRewardType.Gold)
						{
							HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold,m_rewards[i],m_goldWhenGetReward);
						}
					}
					if(!isFlyItem)
						Timer.AddDelayFunc(2,FlyEffectEnd);
				}
			}
			else if(MissionManager.Instance.CurrentIsRiddleMission())
			{
				CameraEffectManager.Singleton.EndBlurRapid();
				LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRiddleRetry>());
			}
			else
			{
				int stageNumber = 0;
				MissionManager.MissionJumpTo jumpto = MissionManager.Instance.GetCurMissionJumpTo(out stageNumber);
				if(jumpto != MissionManager.MissionJumpTo.None)
				{
					// The jump runs after a 0.3 delay, while the popup is closed right away below.
					Timer.AddDelayFunc(0.3f,delegate(){
						if(jumpto == MissionManager.MissionJumpTo.Challenge)
						{
							HudManager.Instance.OnChallengeBtnClick();
						}
						else if(jumpto == MissionManager.MissionJumpTo.UserInfo)
						{
							HudManager.Instance.OnClickMyInfo();
						}
						else if(jumpto == MissionManager.MissionJumpTo.Stage)
						{
							// The map moves to the stage first; the stage is clicked only in the
							// move's completion callback.
							MapController.Instance.MoveToStage(stageNumber,delegate(){
								MapController.Instance.ClickStage(stageNumber);
							});
						}
						else if(jumpto == MissionManager.MissionJumpTo.Social)
						{
							UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
						}
					});
				}
				LoginState.Instance.ClosePopUpWindow(true,false);
			}
		}
		);
	}

	void FlyEffectEnd()
	{
		m_okBtn.isEnabled = true;
		m_cancelBtn.isEnabled = true;
		// Restores the collider to the background sprite's own width and height.
		m_background.GetComponent<BoxCollider>().size = new Vector3(m_background.width,m_background.height,0);
		// Advances to the next mission before Refresh, so the window shows the new mission, or the
		// finished state when none remain.
		MissionManager.Instance.StartNewMission();
		m_okBtn.SetState(UIButtonColor.State.Normal,false);
		m_cancelBtn.SetState(UIButtonColor.State.Normal,false);
		CloudLoginManager.Instance.UploadUserData(null,null);
		// The "MissionGetReward1" tweens are added before Refresh and the "MissionGetReward2"
		// tweens after it, bracketing the content swap.
		FlyEffectManager.Singleton.AddTweenerAnim("MissionGetReward1",m_rewardTrans,null);
		FlyEffectManager.Singleton.AddTweenerAnim("MissionGetReward1",m_missionBoard,null);
		Refresh();
		FlyEffectManager.Singleton.AddTweenerAnim("MissionGetReward2",m_rewardTrans,null);
		FlyEffectManager.Singleton.AddTweenerAnim("MissionGetReward2",m_missionBoard,null);
	}

	void ShowFlash()
	{

	}

	void GetMissionRewards(GameRewards reward)
	{
		// r is declared inside the loop, so each delayed delegate captures its own reward entry,
		// not the last one.
		using(List<GameRewards.RewardValue>.Enumerator iter = reward.Items.GetEnumerator())
		{
			while(iter.MoveNext())
			{
				GameRewards.RewardValue r = iter.Current;
				if(r.Type == GameRewardType.Gold)
				{
					m_goldWhenGetReward += r.Value;
					// Gold and pet points are credited after a 0.5 delay, items after 1.
					Timer.AddDelayFunc(0.5f,delegate(){
						PaymentManager.CoinsEvent = "Mission";
						PaymentManager.GetInstance().AddCoins(r.Value,true);
						if(GameEnviroment.Instance.EnableGA)
						{
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", r.Value, "Mission", "Mission" + MissionManager.Instance.GetCurMissionID());
						}
						TDGAVirtualCurrency.OnReward(r.Value,"Mission");
					});
				}
				else if(r.Type == GameRewardType.PetPoint)
				{
					m_CPWhenGetReward += r.Value;
					Timer.AddDelayFunc(0.5f,delegate(){
						PetManager.Singleton.AddPetPoint(r.Value);
					});
					// Unlike gold, the pet point analytics event is sent at once, not inside the
					// delayed call.
					if(GameEnviroment.Instance.EnableGA)
					{
						GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", r.Value, "Mission", "Mission" + MissionManager.Instance.GetCurMissionID());
					}
				}
				else if (r.Type == GameRewardType.Item)
				{
					Timer.AddDelayFunc(1f, delegate()
					{
						if(GameEnviroment.Instance.EnableGA)
						{
							// The resource name is the item id's text with underscores removed.
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, r.ItemId.ToString().Replace("_", string.Empty), r.Value, "Mission", "Mission" + MissionManager.Instance.GetCurMissionID());
						}
						GameUserItemManager.ItemEvent = "Mission";
						GameUserItemManager.Instance.AddItem(r.ItemId, r.Value, r.TimeLimit);
					});
				}
			}
		}
	}

	void Refresh()
	{
		UILabel l = this.GetChildComponent<UILabel>("OKBtnLabel");
		// With no mission left, the finished texts and picture replace the board and rewards, the
		// OK label resets, and the rest of Refresh is skipped.
		if(!MissionManager.Instance.MissionAvailable())
		{
			m_missionTitle.text = Localization.Get("TxtMissionFinishedTitle");
			m_finishContent.text = Localization.Get("TxtMissionFinishedContent");
			m_missionDiscribe.text = Localization.Get("TxtMissionFinishedDiscribe");
			m_missionFinishTrans.gameObject.SetActive(true);
			l.text = Localization.Get("UIMissionOKBtn");
			m_finishContent.gameObject.SetActive(true);
			m_missionBoard.gameObject.SetActive(false);
			m_rewardTrans.gameObject.SetActive(false);
			return;
		}
		m_missionTitle.text = MissionManager.Instance.GetCurMissionTitle();
		m_missionContent.text = MissionManager.Instance.GetCurMissionContent();
		m_missionDiscribe.text = MissionManager.Instance.GetCurMissionDiscribe();
		m_missionIcon.SetIcon(MissionManager.Instance.GetCurMissionIconName(),false);
		m_missionRewards = MissionManager.Instance.GetCurMissionReward();
		m_missionFinishTrans.gameObject.SetActive(false);
		m_finishContent.gameObject.SetActive(false);
		m_rewardTrans.gameObject.SetActive(true);
		m_missionBoard.gameObject.SetActive(true);
		// Loops over the larger count. With one reward and two slots, slot 0 shows it and slot 1
		// is hidden; rewards past the slot count are skipped.
		int num = Math.Max(m_missionRewards.Items.Count,m_rewards.Count);
		for(int i = 0; i < num; i ++)
		{
			if(i < m_rewards.Count && i < m_missionRewards.Items.Count)
			{
				m_rewards[i].gameObject.SetActive(true);
				RefreshReward(m_rewards[i],m_missionRewards.Items[i]);
			}
			else
			{
				if(m_rewards.Count > i)
					m_rewards[i].gameObject.SetActive(false);
			}
		}
		// One reward shifts the reward row to x 123 and two put it at 0; other counts leave it
		// where it was.
		if(m_missionRewards.Items.Count == 1)
		{
			this.GetChildComponent<Transform>("RewardTrans").LocalPositionX(123);
		}
		else if(m_missionRewards.Items.Count == 2)
		{
			this.GetChildComponent<Transform>("RewardTrans").LocalPositionX(0);
		}
		UILabel progresslabel = this.GetChildComponent<UILabel>("ProgressLabel");
		progresslabel.text = MissionManager.Instance.GetCurMissionProgress().ToString() + "/" + MissionManager.Instance.GetCurMissionTargetProgress();
		UISprite pro = this.GetChildComponent<UISprite>("ProgressBar");
		// Example: progress 3 of target 5 shows "3/5" and fills 0.6 of the bar.
		pro.fillAmount = (float)MissionManager.Instance.GetCurMissionProgress() / MissionManager.Instance.GetCurMissionTargetProgress();
		m_okBtn.GetComponent<Animation>().enabled = true;
		if(MissionManager.Instance.GetCurMissionProgress() >= MissionManager.Instance.GetCurMissionTargetProgress())
		{
			l.text = Localization.Get("UIMissionGetRewardBtn");
		}
		else
		{
			int stageNumber = 0;
			// A mission that is neither a riddle nor has a jump target gets the plain OK label and
			// no button animation; otherwise the label offers to go to it.
			if(!MissionManager.Instance.CurrentIsRiddleMission() && MissionManager.Instance.GetCurMissionJumpTo(out stageNumber) == MissionManager.MissionJumpTo.None)
			{
				l.text = Localization.Get("UIMissionOKBtn");
				m_okBtn.GetComponent<Animation>().enabled = false;
			}
			else
				l.text = Localization.Get("UIMissionGotoBtn");			
		}
	}

	public override void OnShow()
	{
		base.OnShow();
		Refresh();
	}

	/// <summary>
	/// Static, so any slot with RewardIcon, TimeLimit and CountLabel children can be filled.
	/// </summary>
	public static void RefreshReward(Transform trans, GameRewards.RewardValue rewardvalue)
	{
		UniIcon icon = UIToolkits.FindComponent<UniIcon>(trans,"RewardIcon");
		if(rewardvalue.Type == GameRewardType.Gold)
		{
			icon.SetIcon("UIBoard:Item_Coins",false);
			UIToolkits.FindComponent<UISprite>(trans,"TimeLimit").gameObject.SetActive(false);
		}
		if(rewardvalue.Type == GameRewardType.PetPoint)
		{
			icon.SetIcon("UIBoard:IconCP",false);
			UIToolkits.FindComponent<UISprite>(trans,"TimeLimit").gameObject.SetActive(false);
		}
		if(rewardvalue.Type == GameRewardType.Item)
		{
			// Infinite heart icons include the time limit, e.g. TimeLimit 24 gives
			// "UISingle:Item_InfiniteHeart_24"; other items use the enum name alone.
			if ((PurchasedItem)rewardvalue.ItemId == PurchasedItem.Item_InfiniteHeart)
			{
				icon.SetIcon("UISingle:" + ((PurchasedItem)rewardvalue.ItemId).ToString()+"_"+ rewardvalue.TimeLimit,false);
			}
			else
				icon.SetIcon("UISingle:" + ((PurchasedItem)rewardvalue.ItemId).ToString(),false);
			// The time-limit badge shows only for items with a positive limit.
			if(rewardvalue.TimeLimit > 0)
			{
				UIToolkits.FindComponent<UISprite>(trans,"TimeLimit").gameObject.SetActive(true);
			}
			else
			{
				UIToolkits.FindComponent<UISprite>(trans,"TimeLimit").gameObject.SetActive(false);
			}
		}
		UILabel countl= UIToolkits.FindComponent<UILabel>(trans,"CountLabel");
		// Example: Value 5 shows "x5".
		countl.text = "x" + rewardvalue.Value.ToString();
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
	}
}

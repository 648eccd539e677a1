/*
 * Runs the challenge screen: a rank list of up to 20 rows plus a pinned row for the player, the
 * countdown to the round's end, the remaining challenge chances, three pet slots, and a start
 * panel that offers coins or a rewarded video. OnCreate looks up child widgets, wires every button
 * and clones the rank rows. OnShow refreshes labels, and also the list and pets when cached rank
 * data exists; InitCloudData loads rank data and calls back OnFinishLoadingRank. Starting follows
 * ChallengeBtn, then TryToStartChallenge, then item use, the start panel or coins, then
 * StartChallenge, with m_isClick blocking repeats. OnUpdate runs every frame to place the pinned
 * row, tick the countdown and leave the screen when time runs out.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Linq;

public class UIChallengeList : UIWindow {
	private UILabel m_CountDown;
	private UILabel m_CountDownShadow;
	private UILabel m_notice;
	private UILabel m_chanceLeft;
	private UILabel m_chanceLeftShadow;
	private UILabel m_skillcontent;
	private UILabel m_sectionLabel;
	private UIButton m_challengeBtn;
	private TweenPosition m_chanceAim;
	private Transform m_clipPanel;
	/// <summary>
	/// Set when a start attempt begins so repeated taps and CancelBtn are ignored; cleared again in
	/// OnShow, in PopStartPanel (the panel waits for the user) and when a coin payment fails.
	/// </summary>
	private bool m_isClick;
	private Animation m_timeaim;
	private Transform m_myRankItem;
	private UIPanel m_darkpanel;
	private UILabel m_watchVideoCountDown;
	private TweenScale m_startPanelScale;
	private UIButton m_startByVideoBtn;
	private Transform m_finger;

	private TweenScale m_petPanelScale;
	/// <summary>
	/// Slot index 0..2, used both into m_petPosBtns and into
	/// PetManager.Singleton.PetsUsedInChallenge, so the two must stay in the same order.
	/// </summary>
	private int m_curSelectPetPosition;
	private PetEnum m_curSelectPetID;
	private UIButton m_petitem;
	private List<UIButton> m_petPosBtns = new List<UIButton>();
	/// <summary>
	/// One cloned selector button per pet, created the first time that pet is listed and reused on
	/// later refreshes instead of being rebuilt.
	/// </summary>
	private Dictionary<PetEnum, UIButton> m_petToSelectBtns = new Dictionary<PetEnum, UIButton>();
	/// <summary>
	/// Non-null only while the pet selection panel is open; OnUpdate shows the dark panel while it
	/// is set, and OnBack closes the pet panel first when it is set.
	/// </summary>
	private Transform m_popTrans;

	/// <summary>
	/// Stays 0 unless the banner reduces the height; OnShow moves the window by this amount when
	/// the holding banner is shown in game.
	/// </summary>
	private float holdingBannerYMoveOffSet;

	public override void OnCreate () {
		base.OnCreate ();
		m_CountDown = GetChildComponent<UILabel> ("TimeTxt");
		m_CountDownShadow = GetChildComponent<UILabel> ("TimeTxtShadow");
		m_challengeBtn = GetChildComponent<UIButton> ("ChallengeBtn");
		m_notice = GetChildComponent<UILabel> ("Notice");
		m_chanceAim = GetChildComponent<TweenPosition> ("Heart");
		m_chanceLeft = GetChildComponent<UILabel> ("ChanceTxt");
		m_chanceLeftShadow = GetChildComponent<UILabel> ("ChanceTxtShadow");
		m_timeaim = GetChildComponent<Animation> ("TimeTxt");
		m_petitem = GetChildComponent<UIButton> ("PetItem");
		m_myRankItem = GetChildComponent<Transform> ("RankItemMySelf");
		m_petPanelScale = GetChildComponent<TweenScale> ("PetPanel");
		m_startPanelScale = GetChildComponent<TweenScale> ("StartPanel");
		m_clipPanel = GetChildComponent<Transform> ("ClipPanel");
		m_darkpanel = GetChildComponent<UIPanel> ("DarkPanel");
		m_skillcontent = GetChildComponent<UILabel> ("SkillContent");
		m_sectionLabel = GetChildComponent<UILabel> ("SectionLabel");
		m_watchVideoCountDown = GetChildComponent<UILabel> ("WatchVideoCountDown");
		m_startByVideoBtn = GetChildComponent<UIButton> ("StartWatchVideo");
		m_finger = GetChildComponent<Transform> ("FTUEPointer");
		//进入状态栏缩小
		float scaleHoldingBanneroffSet = (BaseApplication.BaseSingleton.Height - GameEnviroment.Instance.HoldingBannerHeightReduce) / 1136f;
		// Scale is (screen height minus banner reduction) / 1136, applied only when below 1, so
		// the UI shrinks but never grows; e.g. height 1136 with a reduction of 100 gives about
		// 0.912.
		if (scaleHoldingBanneroffSet < 1) {
			mUIObject.transform.localScale = new Vector3 (scaleHoldingBanneroffSet, scaleHoldingBanneroffSet, scaleHoldingBanneroffSet);
		}

		if (GameEnviroment.Instance.HoldingBannerHeightReduce > 0) {
			// Half the reduced height, e.g. a reduction of 100 gives an offset of 50.
			holdingBannerYMoveOffSet = GameEnviroment.Instance.HoldingBannerHeightReduce / 2;
		}

		// Creates the room list window only on first use, then shows it every time; RewardBtn
		// follows the same pattern.
		AddChildComponentMouseClick("RoomBtn", delegate {
			if (UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>() == null) {
				UIWindowManager.Singleton.CreateWindow<UIChallengeRoomList>();
			}
			UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().ShowWindow();
		});
		AddChildComponentMouseClick("RewardBtn", delegate {
			if (UIWindowManager.Singleton.GetUIWindow<UIChallengeRuleAndReward>() == null) {
				UIWindowManager.Singleton.CreateWindow<UIChallengeRuleAndReward>();
			}
			UIWindowManager.Singleton.GetUIWindow<UIChallengeRuleAndReward>().ShowWindow();
		});
			
		AddChildComponentMouseClick("StartUseCoin", delegate {
			if(GameEnviroment.Instance.EnableGA) {
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:StartPanel_ClickCoin");
			}
			HideStartPanel();
			StartWithCoin();
		});
		// Both branches close the panel; only the analytics event differs, depending on whether
		// the video button was enabled at that moment.
		AddChildComponentMouseClick("CancelStartPanelBtn", delegate {
			if(m_startByVideoBtn.enabled){
				if(GameEnviroment.Instance.EnableGA) {
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:CloseStartPanelWithAdValid");
				}
			}else{
				if(GameEnviroment.Instance.EnableGA) {
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:CloseStartPanel");
				}
			}
			HideStartPanel();
		});
		AddChildComponentMouseClick("StartWatchVideo", delegate {
			if(GameEnviroment.Instance.EnableGA) {
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:StartPanel_ClickAD");
			}
			// The callback runs only after the video reports completion: it starts the challenge
			// and stores the current tick in memory and in DB, which RefreshStartPanel uses for
			// the 25-minute cooldown.
			GlobalVars.Ads.ShowVideo(delegate {
				HideStartPanel();
				StartChallenge();
				LocalUser.Current.LastWatchChallengeVideoTick = DateTime.Now.Ticks;
				DB.SetLong("LastWatchChallengeVideoTickL", LocalUser.Current.LastWatchChallengeVideoTick);
				if(GameEnviroment.Instance.EnableGA) {
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:StartChallengeFromRewardedVideo");
				}
				LocalUser.Current.ChangePayScore(PayScores.WatchRewardedVideo);
			}, videoId);
		});
		AddChildComponentMouseClick ("WeekRankBtn", delegate {
			LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>());//请稍等…
			WindowHelper.LoadingData(UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>(), true);
			// Requests the current week's rank list; an empty result means the weekly ranking has
			// not started, and the second delegate handles a server timeout.
			CloudStore.Instance.GetChallengeWeekRank(GlobalVars.ServerTime.WeekOfYear(), delegate {
				if(CloudStore.Instance.ChallengeWeekList.Count > 0){
					WindowHelper.LoadingData(UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>(), false);
					CloudStore.Instance.ChallengeWeekRank = 0;
					// Scans from the end, so if the account appears more than once the lowest
					// index wins; the stored rank is 1-based and stays 0 when the account is
					// absent.
					for (int i = CloudStore.Instance.ChallengeWeekList.Count - 1; i >= 0; i--) {
						if (CloudStore.Instance.ChallengeWeekList [i].UserId != null && CloudStore.Instance.ChallengeWeekList [i].UserId.Equals (CloudLoginManager.Instance.CurrentUser.Account)) {
							CloudStore.Instance.ChallengeWeekRank = i + 1;
						}
					}
					UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>().RefreshData();
				}else{
					LoginState.Instance.ClosePopUpWindow(true);
					UIMessageBox.Show(Localization.Get("WeekRankNotStart"), true);
				}
			}, delegate {
				LoginState.Instance.ClosePopUpWindow(true);
				UIMessageBox.Show(Localization.Get("ServerTimeOut"), true);
			});
		});

		AddChildComponentMouseClick("RewardBtn1", delegate {
			UIWindowManager.Singleton.GetUIWindow<UIChallengeRuleAndReward>().ShowReward();
		});

		//=====================================================挑战
		AddChildComponentMouseClick("ChallengeBtn", delegate {
			// DayOfYear marks the first click of each day; a stored value of -1 means the player
			// has never clicked start, which triggers the extra first-ever event.
			if(LocalUser.Current.LastClickChallengeStartDay != DateTime.Now.DayOfYear){
                //用户第一次进入挑战时打点
                if(LocalUser.Current.LastClickChallengeStartDay == -1 && GameEnviroment.Instance.EnableGA) {
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:FirstClickStartBtn");
				}
				LocalUser.Current.LastClickChallengeStartDay = DateTime.Now.DayOfYear;
				DB.SetInt("LastClickChallengeStartDay", LocalUser.Current.LastClickChallengeStartDay);
				if(GameEnviroment.Instance.EnableGA) {
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:TodayFirstClickStartBtn");
				}
			}
			GlobalVars.InvokeStarterStep(StarterStep.ClickStartBtn);
			if(GameEnviroment.Instance.EnableGA) {
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:ClickStartBtn");
			}
			// For the first two joins no name prompt appears; after that, guest users go through
			// the change-name window, which receives TryToStartChallenge as its continuation.
			if (GlobalVars.JoinChallengeTimes < 2) {
				//前两次不提示
				TryToStartChallenge ();
			} else {
				if (CloudLoginManager.Instance.CurrentUser.UserType == UserEnum.Guest) {
					UIWindowManager.Singleton.CreateWindow<UIChangeName> ().ShowChangeNameUI (Localization.Get ("UIChallengeChangeName"), TryToStartChallenge);
				} else {
					TryToStartChallenge ();
				}
			}
		});

		// Back is ignored while a start attempt is running, so the window cannot be torn down
		// during the heart animation or loading.
		AddChildComponentMouseClick("CancelBtn", delegate {
			if (m_isClick) {
				return;
			}
			OnBack();
		});

		AddChildComponentMouseClick("SelectPetBtn", delegate {
			HideSelectPetPanel();
			m_popTrans = null;
			// The choice is applied only when that pet ID is not already in any slot, so one pet
			// cannot fill two slots; the slot sprite is changed only for a real pet, not for None.
			if(!PetManager.Singleton.PetsUsedInChallenge.Contains(m_curSelectPetID)) {
				if(m_curSelectPetID != PetEnum.None) {
					m_petPosBtns[m_curSelectPetPosition].normalSprite = "Block" + (int)m_curSelectPetID;
				}
				PetManager.Singleton.PetsUsedInChallenge[m_curSelectPetPosition] = m_curSelectPetID;
				PetManager.Singleton.Save();
			}
			// Redraws all three slots from the saved data, overwriting the sprite set above.
			RefreshPetPosition();
		});

		AddChildComponentMouseClick("CancelPetBtn", delegate {
			HideSelectPetPanel();
			m_popTrans = null;
		});

		// Buttons Pet1Btn..Pet3Btn are added in order, so a button's index in m_petPosBtns is its
		// slot index, which OnPopPetList relies on.
		for (int i = 0; i < 3; i ++) {
			UIButton button = GetChildComponent<UIButton>("Pet" + (i + 1) + "Btn");
			m_petPosBtns.Add(button);
			AddChildComponentMouseClick (button.name, OnPopPetList);
		}

		//创建排行列表
		GameObject originalitem = GetChildComponent<Transform> ("RankItem1").gameObject;
		// RankItem1 is cloned into RankItem2..RankItem20 under the same parent and at the same
		// position, giving the 20 rows DisplayList looks up by name and positions later.
		for (int i = 2; i <= 20; i++) {
			GameObject rankitem = GameObject.Instantiate (originalitem);
			rankitem.transform.parent = originalitem.transform.parent;
			rankitem.transform.localScale = originalitem.transform.localScale;
			rankitem.transform.localPosition = originalitem.transform.localPosition;
			rankitem.name = "RankItem" + i;
		}

		if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam) {
			// Picks the ad placement id for this skin; every other skin keeps the empty id set at
			// the field.
			videoId = "freeEntry";
		}

	}
	string videoId = string.Empty;
	/// <summary>
	/// Tries to pay in order: one owned challenge item, then the start panel if a video can play,
	/// then coins directly. m_isClick is set first so a second tap during any of these returns at
	/// once.
	/// </summary>
	private void TryToStartChallenge() {
		if(m_isClick) {
			return;
		}
		m_isClick = true;
		GameUserItemManager.ItemEvent = "StartChallenge";
		if (GameUserItemManager.Instance.UseItem (PurchasedItem.Item_Challenge)) {
			m_chanceAim.transform.parent.gameObject.SetActive(true);
			m_chanceAim.ResetToBeginning ();
			m_chanceAim.PlayForward ();
			// The chance label shows the count after the item is used, while the heart animation
			// plays.
			m_chanceLeft.text = GameUserItemManager.Instance.GetItemCount (PurchasedItem.Item_Challenge).ToString ();
			m_chanceLeftShadow.text = m_chanceLeft.text;
			EventDelegate.Set (m_chanceAim.onFinished, delegate {
				// The handler clears itself on its first run so the animation's finish starts the
				// challenge only once.
				m_chanceAim.onFinished.Clear();
				m_chanceAim.transform.parent.gameObject.SetActive(false);
				StartChallenge ();
			});
		} else {
			if (GlobalVars.Ads.CanPlayVideo(videoId)) {
				PopStartPanel ();
			} else {
				StartWithCoin();
			}
		}
	}

	/// <summary>
	/// Price comes from config. On success the cost is added to the challenge total, purchase and
	/// use are logged, and the challenge starts. On failure m_isClick is reset so the player can
	/// retry after buying, and the coin tab of the store opens through LoginState or GameState,
	/// depending on the current app state.
	/// </summary>
	private void StartWithCoin(){
		int price = CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge);
		PaymentManager.CoinsEvent = "StartChallenge";
		if(PaymentManager.GetInstance().ConsumeCoins(price)) {
			if(GlobalVars.UseSFX) {
				AudioController.Play("Purchase");
			}
			ChallengeManager.CostCoinsInChallenge += price;
			TDGAItem.OnPurchase(PurchasedItem.Item_Challenge.ToString(), 1, price);
			TDGAItem.OnUse(PurchasedItem.Item_Challenge.ToString(), 1);
			if(GameEnviroment.Instance.EnableGA) {
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyChance"+PurchasedItem.Item_Challenge.ToString(), CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge));
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge), "InChallenge", PurchasedItem.Item_Challenge.ToString());
			}
			StartChallenge();
		}else{
			PaymentManager.GetInstance().CartType = "UIChallenge";
			m_isClick=false;
			//显示货币界面
			if(BaseApplication.BaseSingleton.CurStateEnum == TStateEnum.Loading) {
				LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
			}else{
				GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
			}
		}
	}

	/// <summary>
	/// Plays the open tween backwards and deactivates the panel when it ends; EventDelegate.Set
	/// replaces any earlier finish handler.
	/// </summary>
	private void HideSelectPetPanel() {
		m_petPanelScale.PlayReverse();
		EventDelegate.Set(m_petPanelScale.onFinished, delegate {
			m_petPanelScale.gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Also restores the HUD items and the pointer that PopStartPanel hid.
	/// </summary>
	private void HideStartPanel() {
		m_startPanelScale.PlayReverse();
		EventDelegate.Set(m_startPanelScale.onFinished, delegate {
			m_startPanelScale.gameObject.SetActive(false);
		});
		HudManager.Instance.HideAllItem(false);
		m_finger.gameObject.SetActive(true);
	}

	/// <summary>
	/// Resets m_isClick because the panel now waits for a choice. It reads video availability once
	/// into m_hasVideo, and clears onFinished before playing forward so the deactivate handler left
	/// by HideStartPanel cannot hide the panel as soon as it opens.
	/// </summary>
	private void PopStartPanel() {
		m_isClick = false;
		HudManager.Instance.SetShowItem (true, false, false, false, false, false, false);
		m_hasVideo = GlobalVars.Ads.CanPlayVideo(videoId);
		download = GlobalVars.Ads.GetAdData<int> (videoId, 0) > 0;
		m_startPanelScale.gameObject.SetActive(true);
		m_startPanelScale.direction = AnimationOrTween.Direction.Forward;
		m_startPanelScale.ResetToBeginning();
		m_startPanelScale.onFinished.Clear();
		m_startPanelScale.PlayForward();
		RefreshStartPanel();
		if(GameEnviroment.Instance.EnableGA) {
			GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:PopStartPanel");
		}
		m_finger.gameObject.SetActive(false);
	}
	private bool m_hasVideo;
	private bool download;
	/// <summary>
	/// Ticks are 100 ns units, so dividing by 10,000,000 gives seconds since the last watched
	/// video. The button turns on only after more than 1500 s, or when interval control is turned
	/// off. For example, 600 s elapsed leaves 900 s and shows 15 and 0. OnUpdate calls this every
	/// frame while the panel is active, so the countdown stays live.
	/// </summary>
	private void RefreshStartPanel() {
		if(m_hasVideo) {
			int totalWatchTime = 25 * 60;
			long leftTime = (DateTime.Now.Ticks - LocalUser.Current.LastWatchChallengeVideoTick) / 10000000;
			if(leftTime > totalWatchTime || GameEnviroment.Instance.DisableRewardedVideoIntervalControll) {
				m_startByVideoBtn.enabled = true;
				m_startByVideoBtn.SetState (UIButtonColor.State.Normal, true);
				m_watchVideoCountDown.gameObject.SetActive(false);
			}else{
				m_watchVideoCountDown.gameObject.SetActive(true);
				m_startByVideoBtn.enabled = false;
				m_startByVideoBtn.SetState (UIButtonColor.State.Disabled, true);
				m_watchVideoCountDown.text = string.Format(Localization.Get("TextWatchableIn"), (totalWatchTime - leftTime) / 60, (totalWatchTime - leftTime) % 60);
			}
		}else{
			m_watchVideoCountDown.gameObject.SetActive(false);
			m_startByVideoBtn.enabled = false;
			m_startByVideoBtn.SetState (UIButtonColor.State.Disabled, true);
		}
	}

	public void RefreshSelectPetPanel() {
		// The template is switched on while it is cloned and switched off again at the end of the
		// method, so clones start active while the template stays hidden.
		m_petitem.gameObject.SetActive(true);
		foreach(KeyValuePair<PetEnum, UIButton> kv in m_petToSelectBtns) {
			kv.Value.gameObject.SetActive(false);
		}
		List<PetData> listforuse = new List<PetData>();
		// Only pets whose data has canUseInChallenge equal to 1 are offered.
		foreach (KeyValuePair<PetEnum, PetObj> pair in PetManager.Singleton.MyPets) {
			if (pair.Value.petData.canUseInChallenge == 1) {
				listforuse.Add (pair.Value.petData);
			}
		}

		for (int i = 0; i < listforuse.Count; i ++) {
			UIButton petButton;
			if (!m_petToSelectBtns.TryGetValue (listforuse [i].id, out petButton)) {
				GameObject petitem = null;
				petitem = GameObject.Instantiate (m_petitem.gameObject);
				petitem.transform.parent = m_petitem.transform.parent;
				petitem.transform.localScale = m_petitem.transform.localScale;
				petitem.transform.localPosition = m_petitem.transform.localPosition;
				petButton = petitem.GetComponent<UIButton> ();
				petButton.normalSprite = "Block" + ((int)listforuse [i].id).ToString ();
				petitem.transform.FindComponent<UISprite>("Background").width = 115;
				petitem.transform.FindComponent<UISprite>("Background").height = 115;
				m_petToSelectBtns.Add (listforuse [i].id, petButton);
				petitem.AddChildComponentMouseClick (OnPetClick);
			}
			petButton.gameObject.SetActive (true);
			UIButton petDetail = petButton.transform.FindComponent<UIButton> ("PetLevel");
			// With more than 8 pets the grid uses two rows and grows to the right (column i/2);
			// otherwise it uses four columns and grows down (row i/4). For example, i=5 goes to
			// column 1, row 1 when there are 8 or fewer pets, and to column 2, row 1 when there
			// are more.
			if (listforuse.Count > 8) {
				petButton.transform.LocalPositionY (m_petitem.transform.localPosition.y - (i % 2) * 130);
				petButton.transform.LocalPositionX (m_petitem.transform.localPosition.x + (i / 2 * 130));
			} else {
				petButton.transform.LocalPositionX (m_petitem.transform.localPosition.x + (i % 4 * 130));
				petButton.transform.LocalPositionY (m_petitem.transform.localPosition.y - (i / 4 * 130));
			}

			PetObj po = PetManager.Singleton.GetPetObj (listforuse[i].id);
			int currmoney;
			int currLv;
			int maxMoney;
			PetManager.Singleton.GetLevelUpNeed (listforuse[i].id, out currmoney, out currLv, out maxMoney);

			UISprite petbg = petButton.transform.FindComponent<UISprite> ("Color");
			UILabel petLv = petDetail.transform.FindComponent<UILabel> ("PetLevelTxt");
			petLv.text = string.Format (Localization.Get ("PetLevel"), po.level);
			petbg.spriteName = "GamePetCollect" + po.petData.collectColor.ToInt ();


			// The level-up badge and button are active only when the player's pet points cover a
			// positive level-up cost; tmpindex holds this iteration's index for the click
			// delegate.
			if (LocalUser.Current.PetPoint >= maxMoney && maxMoney > 0) {
				petDetail.isEnabled = true;
				petDetail.transform.FindComponent<UISprite> ("LevelUp").gameObject.SetActive (true);
				int tmpindex = i;
				petDetail.gameObject.AddChildComponentMouseClick(delegate {
					UIWindowManager.Singleton.CreateWindow<UIPetList>().SetShowPet(listforuse[tmpindex].id);
					LoginState.Instance.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIPetList>());
					HideSelectPetPanel();
				});
			} else {
				petDetail.isEnabled = false;
				petDetail.transform.FindComponent<UISprite> ("LevelUp").gameObject.SetActive (false);
			}
		}

		m_petitem.gameObject.SetActive(false);
	}

	/// <summary>
	/// Marks the Select sprite only on the button matching UIButton.current and takes that pet as
	/// the choice; if nothing matches, m_curSelectPetID keeps its previous value. It then shows the
	/// pet's skill text, or a prompt when the choice is None.
	/// </summary>
	private void OnPetClick() {
		foreach(KeyValuePair<PetEnum, UIButton> kv in m_petToSelectBtns) {
			if(kv.Value == UIButton.current) {
				kv.Value.transform.FindComponent<UISprite> ("Select").gameObject.SetActive (true); 
				m_curSelectPetID = kv.Key;
			}else{
				kv.Value.transform.FindComponent<UISprite> ("Select").gameObject.SetActive (false); 
			}
		}
		if(m_curSelectPetID == PetEnum.None) {
			m_skillcontent.gameObject.SetActive(true);
			m_skillcontent.text = Localization.Get("ChoosePetForFight");
		} else {
			string petSkillContent = string.Empty;
			string gity = string.Empty;
			PetManager.Singleton.GetPetSkillDescription (m_curSelectPetID, out petSkillContent, out gity);
			m_skillcontent.gameObject.SetActive(true);
			petSkillContent = Localization.Get("PetSkill") + petSkillContent;
			m_skillcontent.text = petSkillContent;
		}
	}

	/// <summary>
	/// Opens the pet list for the current slot from outside a click, by temporarily posing as that
	/// slot's button, because OnPopPetList reads UIButton.current.
	/// </summary>
	public void PopPetList() {
		UIButton.current = m_petPosBtns[m_curSelectPetPosition];
		OnPopPetList();
		UIButton.current = null;
	}

	/// <summary>
	/// Slots with an index below ChallengeTakePetCount are unlocked and open the selection panel;
	/// any other slot opens the purchase window for that position.
	/// </summary>
	private void OnPopPetList() {
		if (UIButton.current == null) {
			return;
		}
		int i = m_petPosBtns.IndexOf (UIButton.current);
		m_curSelectPetPosition = i;
		m_curSelectPetID = PetManager.Singleton.PetsUsedInChallenge [i];
		if (LocalUser.Current.ChallengeTakePetCount > m_curSelectPetPosition) {
            RefreshSelectPetPanel();
			// Takes only the first entry the dictionary yields, so the panel opens with that pet
			// preselected and OnPetClick replaces the slot's current pet as the choice; with no
			// entries, current stays the slot button and the choice is unchanged.
			foreach(KeyValuePair<PetEnum, UIButton> kv in m_petToSelectBtns) {
				UIButton.current = kv.Value;
				break;
			}
			OnPetClick();
			m_petPanelScale.gameObject.SetActive(true);
			m_petPanelScale.direction = AnimationOrTween.Direction.Forward;
			m_petPanelScale.ResetToBeginning();
			m_petPanelScale.onFinished.Clear();
			m_petPanelScale.PlayForward();
			// Setting this marks the panel as open for OnBack and for the dark overlay in
			// OnUpdate.
			m_popTrans = m_petPanelScale.transform;
		} else {
			UIWindowManager.Singleton.CreateWindow<UIBuyPetPosition> ().BuyPosition (m_curSelectPetPosition);
		}
	}

	public void RefreshPetPosition() {
		for (int i = 0; i < 3; i ++) {
			// Below 40 finished stages every slot is shown as blocked and disabled, whatever pets
			// are saved.
			if (LocalUser.Current.FinishedStageCount >= 40) {
				GetChildComponent<UILabel> ("SelectPetTxt").text = Localization.Get("UITitleDetailsPet");
				Transform glow = GetChildComponent<Transform> ("BlinkAnim" + (i + 1));
				Transform pet = GetChildComponent<Transform> ("PetTrans" + (i + 1));
				if (LocalUser.Current.ChallengeTakePetCount > i) {
					if (PetManager.Singleton.PetsUsedInChallenge [i] == PetEnum.None) {
						m_petPosBtns [i].normalSprite = "bg-partner";
						pet.gameObject.SetActive (false);
						glow.gameObject.SetActive (true);
					} else {
						m_petPosBtns [i].normalSprite = "bg-partner";
						pet.gameObject.SetActive (true);
						glow.gameObject.SetActive (false);
						UISprite picSprite = pet.GetComponentInChildren<UISprite> ();
						picSprite.spriteName = "Block" + (int)PetManager.Singleton.PetsUsedInChallenge [i];
						UILabel lvLabel = pet.GetComponentInChildren<UILabel> ();
						lvLabel.text = "Lv" + PetManager.Singleton.GetPetObj (PetManager.Singleton.PetsUsedInChallenge [i]).level;
					}
				} else {
					m_petPosBtns [i].normalSprite = "bg-companions-lock";
					pet.gameObject.SetActive (false);
					glow.gameObject.SetActive (false);
					// Only the first locked slot stays clickable so it can be bought; later ones
					// are disabled. For example, with ChallengeTakePetCount 1, slot 0 is open,
					// slot 1 is locked but enabled, and slot 2 is disabled.
					if ((i - LocalUser.Current.ChallengeTakePetCount) >= 1) {
						m_petPosBtns [i].isEnabled = false;
					} else {
						m_petPosBtns [i].isEnabled = true;
					}
				}
			} else {
				GetChildComponent<UILabel> ("SelectPetTxt").text = Localization.Get ("ChoosePetForFight1");
				m_petPosBtns [i].isEnabled = false;
				m_petPosBtns [i].normalSprite = "BlockNone";
			}
		}
	}

	/// <summary>
	/// Set when the exit begins so OnUpdate, which calls OnBack when the countdown reaches zero,
	/// does not start the exit again on later frames; OnShow clears it.
	/// </summary>
	private bool m_isWaitingForExit = false;
	/// <summary>
	/// Unwinds one layer per call: the pet panel first, then a visible room list, and only then the
	/// return to the map behind a loading screen. callback runs after the window is hidden.
	/// </summary>
	public void OnBack( System.Action callback = null) {
		if (m_popTrans != null) {
			m_popTrans = null;
			HideSelectPetPanel();
		} else if(UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>() != null && UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().Visible) {
			UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().HideWindow(true);
		} else {
			GlobalVars.CurAppFlow = TAppFlow.Map;
			m_petPanelScale.gameObject.SetActive(false);
			m_isWaitingForExit = true;
			UILoading.ShowLoading(delegate {
				HideWindow (true);
				HudManager.Instance.ShowMapItems ();
				UILoading.HideLoading ();
				if (callback != null) {
					callback ();
				}
			});
			AudioController.PlayMusic("MapMusic");
			MapController.Instance.ShowMapObj();
			CameraEffectManager.Singleton.EndBlurRapid();
		}
	}

	/// <summary>
	/// The counters below change only when analytics is enabled, and JoinChallengeTimes also
	/// controls the name prompt in the ChallengeBtn handler.
	/// </summary>
	private void StartChallenge() {
		// 玩家点击挑战开始按钮，GA_Event +1
		if(GameEnviroment.Instance.EnableGA) {
			GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:ChallengeEnter");
			
			// 挑战总玩家数
			if(GlobalVars.JoinChallengeTimes == 0) {
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:TotalUser");
			}
			
			// 挑战当天总玩家数
			if(CloudLoginManager.Instance.CurrentUser.ChallengeLevel == -1) {
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:TodayUser");
				GlobalVars.JoinChallengeDays ++;
				DB.SetInt("JoinChallengeDays", GlobalVars.JoinChallengeDays);
			}
			
			// 挑战总次数
			GlobalVars.JoinChallengeTimes = GlobalVars.JoinChallengeTimes + 1;
			DB.SetInt("JoinChallengeTimes", GlobalVars.JoinChallengeTimes);
		}
		
		GlobalVars.InvokeStarterStep(StarterStep.StartChallenge);
		// A player who already has a rank starts at the current user count; an unranked one is
		// counted as one more entrant, e.g. 50 users gives 51.
		int url = RankManager.Singleton.MyRank > 0 ? RankManager.Singleton.CurrChallengeUserCount : RankManager.Singleton.CurrChallengeUserCount + 1;
		ChallengeManager.CurrChallengeRank = url;
		ChallengeManager.SavedCurrChallengeRank = url;
		UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead> ().SetRankTxt (url.ToString());
		// The stage number and its data are loaded before the loading screen; the state switch to
		// Game happens on the next frame inside the loading callback.
		GlobalVars.CurStageNum = ChallengeManager.GetChallengStage();
		GlobalVars.CurStageData = StageData.CreateStageData();
		GlobalVars.CurStageData.LoadStageData (GlobalVars.CurStageNum);
		AudioController.StopMusic();
		HudManager.Instance.HideAllItem ();
		UILoading.ShowLoading(delegate {
			HideWindow(true);
			PetManager.Singleton.LoadPetsForGame ();
			BaseApplication.BaseSingleton.ChangeStateNextFrame ((int)TStateEnum.Game);
			CameraEffectManager.Singleton.EndBlurRapid();
			GlobalVars.EnterGame ();
		}, 20f);
		GlobalVars.CurAppFlow = TAppFlow.GameMode_Challenge;
		GlobalVars.UsingItem = PurchasedItem.None;
		ChallengeManager.CurrChallengeProgress = 0;
		RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Idle;
		MissionManager.Instance.InvokeMissionCumulative (MissionManager.MissionCase.Challenge, 1);
	}

	/// <summary>
	/// With room id 0 the player joins a room first and rank data loads after that; a failed join
	/// sets the loading state to Failed. In a room without usable cache the rank data is reloaded;
	/// with valid cache nothing is requested.
	/// </summary>
	public void InitCloudData(){
		if(CloudLoginManager.Instance.CurrentUser.ChallengeRoomId == 0) {
			RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Loading;
			CloudStore.Instance.AutoJoinRoom (delegate {
				RankManager.Singleton.InitChallengeData(OnFinishLoadingRank);
			}, delegate {
				RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Failed;
			});
		} else if(!RankManager.Singleton.IsCachedDataAvailable()) {
			RankManager.Singleton.InitChallengeData(OnFinishLoadingRank, true);
		}
	}

	public override void OnShow() {
		base.OnShow();
		//移动挑战界面
		if(GameEnviroment.Instance.HoldingBannerInGame) {
			mUIObject.transform.LocalPositionY(holdingBannerYMoveOffSet);
		}

		CameraEffectManager.Singleton.BlurGameArea (false, false,false);
		MapController.Instance.OpenFog(false, false);

		GlobalVars.CurAppFlow = TAppFlow.ChallengeScreen;
		ChallengeManager.CurrChallengeProgress = -1;
		HudManager.Instance.HideAllItem ();
		m_isWaitingForExit = false;

		m_chanceAim.ResetToBeginning ();
		Timer.AddDelayFunc(0.5f, delegate {
			AudioController.PlayMusic("ChallengeUI");
		});
		m_isClick = false;
		int challengeItemCount = GameUserItemManager.Instance.GetItemCount (PurchasedItem.Item_Challenge);
		m_chanceLeft.text = challengeItemCount.ToString ();
		m_chanceLeftShadow.text = m_chanceLeft.text;

		// The coin hint and plain button sprite appear only when there are no chances left and no
		// video can play.
		if (challengeItemCount == 0 && !GlobalVars.Ads.CanPlayVideo(videoId)) {
			GetChildComponent<Transform> ("NeedGold").gameObject.SetActive (true);
			m_challengeBtn.normalSprite = "btn-tw-challenge-noflash";
		} else {
			GetChildComponent<Transform> ("NeedGold").gameObject.SetActive (false);
			m_challengeBtn.normalSprite = "btn-wt-challenge";
		}
		MapController.Instance.HideMapObj ();
		int sectionIndex = CloudLoginManager.Instance.CurrentUser.ChallengeRoomId;
		// Room ids above 10000 are shown without that offset, e.g. 10005 is shown as room 5.
		if(sectionIndex > 10000) {
			sectionIndex -= 10000;
		}
		m_sectionLabel.text = string.Format (Localization.Get("ChallengeRoomText"), sectionIndex);

		// Without cached rank data the list waits for OnFinishLoadingRank, and ShowWindowRefresh
		// shows the loading overlay meanwhile.
		if (RankManager.Singleton.IsCachedDataAvailable ()) {
			RefreshList();
			RefreshPetPosition ();
		}
		ShowWindowRefresh ();

		if(LocalUser.Current.LastOpenChallengeUIDay != DateTime.Now.DayOfYear){
			//用户第一次进入挑战时打点
			if(LocalUser.Current.LastOpenChallengeUIDay == -1 && GameEnviroment.Instance.EnableGA) {
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:FirstOpenUI");
			}
			LocalUser.Current.LastOpenChallengeUIDay = DateTime.Now.DayOfYear;
			DB.SetInt("LastOpenChallengeUIDay", LocalUser.Current.LastOpenChallengeUIDay);
			if(GameEnviroment.Instance.EnableGA) {
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:TodayFirstOpenUI");
				if(GameUserItemManager.Instance.GetItemCount (PurchasedItem.Item_Challenge)==0) {
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:TodayFirstOpenUINoChance");
				}
			}
		}
		if(GameEnviroment.Instance.EnableGA) {
			GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:ShowChallengeUI");
		}
		
		GlobalVars.InvokeStarterStep(StarterStep.ShowChallengeNotice);
		GlobalVars.InvokeStarterStep(StarterStep.ClickNoticeBtn);
		GlobalVars.InvokeStarterStep(StarterStep.ShowChallengeUI);
	}

	/// <summary>
	/// Turns the loading overlay on only while rank data is still loading; OnFinishLoadingRank
	/// turns it off.
	/// </summary>
	public void ShowWindowRefresh() {
		GetChildComponent<UILabel>("UserCount").text = RankManager.Singleton.CurrChallengeUserCount.ToString();
		if (RankManager.Singleton.IsLoadingRank ()) {
			WindowHelper.LoadingData (this, true);
		}
	}

	public void OnFinishLoadingRank() {
		WindowHelper.LoadingData (this, false);
		GetChildComponent<UILabel>("UserCount").text = RankManager.Singleton.CurrChallengeUserCount.ToString();
		// A ChallengeLevel of -1 means the player has not played this round, which selects notice
		// 1. Otherwise the notice depends on rank: first place, a positive rank, or no rank.
		// Notice 3 also shows MyRank minus the baseRank returned by GetChallengeReward.
		if (CloudLoginManager.Instance.CurrentUser.ChallengeLevel > -1) {
			int stage;
			int round;
			int baseRank;
			int allRounds;
			int myFlags;
			ChallengeManager.GetChallengeReward (RankManager.Singleton.CurrChallengeUserCount, RankManager.Singleton.MyRank, out stage, out round, out baseRank, out allRounds, out myFlags);

			if (RankManager.Singleton.MyRank == 1) {
				m_notice.text = string.Format (Localization.Get ("ChallengeNotice4"), RankManager.Singleton.CurrChallengeUserCount);
			} else if (RankManager.Singleton.MyRank > 0) {
				m_notice.text = string.Format (Localization.Get ("ChallengeNotice3"), CloudLoginManager.Instance.CurrentUser.ChallengeLevel, RankManager.Singleton.MyRank, RankManager.Singleton.MyRank - baseRank);
			} else {
				m_notice.text = string.Format (Localization.Get ("ChallengeNotice2"), RankManager.Singleton.CurrChallengeUserCount);
			}
		} else {
			m_notice.text = Localization.Get ("ChallengeNotice1");
		}
		// The list and slots are redrawn only while the window is visible; OnShow redraws them
		// from cache when it opens.
		if(Visible){
			RefreshList();
			RefreshPetPosition ();
		}
	}

	public void RefreshList() {
		int sectionIndex = CloudLoginManager.Instance.CurrentUser.ChallengeRoomId;
		if(sectionIndex > 10000) {
			sectionIndex -= 10000;
		}
		m_sectionLabel.text = string.Format (Localization.Get("ChallengeRoomText"), sectionIndex);
		DisplayList (RankManager.Singleton.GetRankList(), m_myRankItem, m_clipPanel);
	}

	public override void OnHide(){
		base.OnHide();
		MapController.Instance.Show();
		ArchivementManager.Instance.RefreshArchivement();
	}
	public override void OnUpdate() {
		base.OnUpdate();
		if(LoginState.Instance.GetPopUpWindow() != null || m_popTrans != null) {
			m_darkpanel.gameObject.SetActive(true);
		}else{
			m_darkpanel.gameObject.SetActive(false);
		}
		// The pinned row follows the player's row at y = 185 - (rank-1)*52, offset by the list's
		// scroll and clamped to [-177, 192]. For example, rank 3 at scroll 0 gives 81, and rank 0
		// gives 237, clamped to 192. Ranks above 20 use row 16, where DisplayList places the
		// player.
		int maxShowRank = RankManager.Singleton.MyRank;
		if(RankManager.Singleton.MyRank > 20) {
			maxShowRank = 16;
		}
		float offSet = 185 - (maxShowRank - 1) * 52 + m_clipPanel.localPosition.y;
		float pos = offSet;
		if(offSet > 192) {
			pos = 192;
		}
		if(offSet < -177) {
			pos = -177;
		}
		m_myRankItem.LocalPositionY(pos);

		long leftsec = 0;
		bool b = false;
		// leftsec of 0 means the round has ended: the screen exits once, and a ranked player then
		// sees the reward window; return skips the rest of the frame.
		string s = StringHelper.GetTimeCountDownString(out leftsec, out b);
		if(leftsec != 0) {
			m_CountDown.text = s;
			m_CountDownShadow.text = s;
			// The timer animation plays only in the last minute and only when the helper's flag is
			// set.
			if(leftsec < 300 && b && leftsec < 60) {
				m_timeaim.Play();
			}
		}else{
			if(!m_isWaitingForExit && !GlobalVars.IsLoading) {
				OnBack(delegate {
					if(RankManager.Singleton.MyRank > 0) {
						LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeReward>());
					}
				});
				return;
			}
		}

		m_challengeBtn.isEnabled = true;
		// Keeps the video cooldown text current while the start panel is open.
		if(m_startPanelScale.gameObject.activeSelf) {
			RefreshStartPanel ();
		}
	}

    /// <summary>
    /// Fills rows RankItem1..RankItem20 from list and hides rows beyond its length. Row i sits at y
    /// = 185 - i*52 and alternates bright and dark backgrounds. The pinned row is shown whenever
    /// MyRank is non-zero, and is filled from the row whose displayed rank equals MyRank, using the
    /// local name and head.
    /// </summary>
    public static void DisplayList(List<CloudChallenge> list, Transform myRankItem, Transform listTrans) {
        if(RankManager.Singleton.MyRank == 0) {
			myRankItem.gameObject.SetActive(false);
        }else{
			myRankItem.gameObject.SetActive(true);
        }
		for(int i = 0; i < 20; i ++) {
			Transform rankItem = listTrans.Find("RankItem" + (i + 1));
			if(i > list.Count - 1) {
				rankItem.gameObject.SetActive(false);
			}else{
				rankItem.gameObject.SetActive(true);
				rankItem.LocalPositionY(185 - (i * 52));
                if(list.Count > i) {
                    int tmpindex = i;
                    rankItem.gameObject.AddChildComponentMouseClick(delegate {
                        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(list[tmpindex].UserId, list[tmpindex].ChallengeName, list[tmpindex].HeadUrl);
                    });
                    int tempRank;
					// When the player ranks below 20, rows 0..9 show ranks 1..10 and rows 10..19
					// continue from MyRank-15. For example, MyRank 40 gives 35 at i=10 and 40 at
					// i=15, which matches the row 16 used in OnUpdate.
					if(RankManager.Singleton.MyRank > 20 && i > 9) {
                        tempRank = RankManager.Singleton.MyRank - 16 + 1 + i;
					}else{
                        tempRank = i + 1;
					}
                    UIButton bg = rankItem.GetComponent<UIButton>();
                    if(i % 2 == 0) {
                        bg.normalSprite = "bg-wt-ranklist_bright";
                    }else{
                        bg.normalSprite = "bg-wt-ranklist_dark";
                    }
                    // The displayed score is ChallengeScore minus 10,000,000 per level, e.g. level
                    // 3 with 30,001,234 shows 1234.
                    RefreshRankItem(rankItem, tempRank, list[i].ChallengeName, list[i].ChallengeLevel, list[i].ChallengeScore - 10000000 * list[i].ChallengeLevel, list[i].HeadUrl);
					if(tempRank == RankManager.Singleton.MyRank) {
						RefreshRankItem(myRankItem, tempRank, LocalUser.Current.GetDisplayName (), list[i].ChallengeLevel, list[i].ChallengeScore - 10000000 * list[i].ChallengeLevel, CloudLoginManager.Instance.GetUserHeadStr ());
						myRankItem.gameObject.AddChildComponentMouseClick(delegate {
							UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(list[tmpindex].UserId, list[tmpindex].ChallengeName, list[tmpindex].HeadUrl);
						});
					}
                }
			}
		}
	}

	/// <summary>
	/// Ranks 1..3 show the crown sprites no1..no3 with an empty rank label, rank 0 shows a question
	/// mark, and higher ranks show the number. The crown is optional on a row, and flagCount picks
	/// the flag sprite suffix.
	/// </summary>
	public static void RefreshRankItem(Transform rankitem, int rank, string name, int flagCount, int score, string headImg) {

		UISprite crown = rankitem.FindComponent<UISprite> ("crown");
		if(crown != null) {
			if(rank <= 3 && rank > 0) {
				crown.gameObject.SetActive(true);
				crown.spriteName = "no" + rank;
			} else {
				crown.gameObject.SetActive(false);
			}
		}
		if(rank == 0) {
			rankitem.FindComponent<UILabel> ("Rank").text = "？";
		}else if(rank > 3){
			rankitem.FindComponent<UILabel> ("Rank").text = rank.ToString();
		}else{
			rankitem.FindComponent<UILabel> ("Rank").text = string.Empty;
		}

		// Names longer than 8 characters are cut to 8 and followed by an ellipsis.
		rankitem.FindComponent<UILabel> ("Name").text = ((name.Length > 8) ? (name.Substring(0, 8) + "...") : (name));
		rankitem.FindComponent<UILabel> ("Score").text = score.ToString();
		UISprite flag = rankitem.FindComponent<UISprite> ("LevelFlags");
		flag.spriteName = "pic-wt-flag" + flagCount;
		SocialHeadTexture headTex = rankitem.FindComponent<SocialHeadTexture>("SocialHead");
		headTex.gameObject.SetActive(true);
		headTex.TryDisplayHead(headImg);
	}
}

/*
 * Runs the in-game bottom item bar: four item buttons, each with a count label, a type icon and a
 * particle frame. Tapping a button goes through ChooseUseItem and CheckUseItemState. It then
 * either opens the buy popup or enters use mode through ChangeToUseItemState, which slides the
 * buttons and shows the instruction board. Targeted items finish in SelectTarget and UseItem.
 * Other items finish through the confirm button in OnUseItemConfirm. Both paths end in
 * HideUseItemState, which reverses the tweens and restores the head window and background.
 * GlobalVars.UsingItem, m_currentUseItemBtn and m_lastPressBtn carry the selection state between
 * these calls.
 */
using UnityEngine;
using System;

public class UIGameBottom : UIWindow
{
	public Transform m_currentEffect;
	
	private UIButton m_lastPressBtn;
	private UIButton m_currentUseItemBtn;
	/// <summary>
	/// Looping particle frame per slot; slots are indexed like m_itemBtn and m_showitems.
	/// </summary>
	private UnityEngine.ParticleSystem[] m_itemframes = new ParticleSystem[4];
	private UIButton m_itemConfirmBtn;
	private UIButton[] m_itemBtn = new UIButton[4];
	private UILabel m_ItemText;
	private TweenPosition m_textBoard;
	private TweenPosition m_itemBoard;
	private UISprite[] m_typeIcon = new UISprite[4];
	private NumberDrawer[] m_freeItemLabel = new NumberDrawer[4];
	private TweenPosition[] m_btTweenPosion = new TweenPosition[4];
	/// <summary>
	/// Start positions captured at creation, because ChangeToUseItemState overwrites each tween's
	/// from and to on every entry.
	/// </summary>
	private Vector3[] m_btFrom = new Vector3[4];
	/// <summary>
	/// First tapped cell of an exchange; UnAvailablePos means the next tap is step one.
	/// </summary>
	private Position m_exchangeFirstPos;
	/// <summary>
	/// Item ids in slot order: index 0 hammer, 1 extra moves, 2 rainbow, 3 exchange. ShowTip(int)
	/// and the slot arrays depend on this order.
	/// </summary>
	private int[] m_showitems;
	/// <summary>
	/// Number of unlocked, visible buttons, recomputed by UpdateItemButtons; OnShow uses it to
	/// decide whether the item board appears.
	/// </summary>
	private int m_itemCount;
	private TweenScale m_introScale;
	private Transform m_tipBoard;
	private UILabel m_tipTxt;
	/// <summary>
	/// True while an exchange swap animates; HideUseItemState refuses to close until the swap
	/// callback clears it.
	/// </summary>
	private bool m_isLockItemUseBoard = false;
	/// <summary>
	/// Slot whose frame UpdateItemButtons leaves lit for the tip. It is 0 until Reset sets it to
	/// -1, which matches no slot.
	/// </summary>
	private int m_showingTip;
	/// <summary>
	/// Set once a hammer has been committed, so taps during its 0.5 s delay cannot consume a second
	/// one.
	/// </summary>
	private bool m_isItemUsed = false;

    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return UIWindow.WindowCamera.GameCamera;
    }
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.BottomLeft;
    }
	
	public bool IsItemShown{ get; set; }
	public bool IsFreeItemUsed{ get; set; }
	
	public override void OnCreate()
	{
		base.OnCreate();
		m_introScale = GetChildComponent<TweenScale>("IntroBoard");
		GameObject pref = Resources.Load("Effects/Itemactivity") as GameObject;
		// Binds the four slots by child name suffix 1 to 4, hides each button until
		// UpdateItemButtons decides, and parents a frame instance at the button's ParticleTag
		// position.
		for (int i = 0; i < 4; i++)
		{	
			m_itemBtn[i] = GetChildComponent<UIButton>("UseItem" + (i + 1).ToString() + "Btn");
			m_btTweenPosion[i] = m_itemBtn[i].GetComponent<TweenPosition>();
			m_btFrom[i] = m_btTweenPosion[i].from;
			m_freeItemLabel[i] = GetChildComponent<NumberDrawer>("FreeItem" + (i + 1).ToString());
			m_itemBtn[i].gameObject.SetActive(false);
			m_typeIcon[i] = GetChildComponent<UISprite>("TypeIcon" + (i + 1));
			GameObject frameobj = Instantiate(pref) as GameObject;
			frameobj.transform.parent = m_itemBtn[i].transform;
			frameobj.transform.localScale = pref.transform.localScale;
			frameobj.transform.localPosition = m_itemBtn[i].transform.Find("ParticleTag").localPosition;
			m_itemframes[i] = frameobj.transform.GetComponent<ParticleSystem>();
		}
		// Button references are cleared only when the board really closed, so a locked exchange
		// keeps its selection.
		AddChildComponentMouseClick("CancelBtn", delegate() { if (HideUseItemState()){ m_currentUseItemBtn = null; m_lastPressBtn = null; }});
		m_textBoard = GetChildComponent<TweenPosition>("ItemAlertBoard");
		m_itemBoard = GetChildComponent<TweenPosition>("ItemBoardSprite");
		m_ItemText = GetChildComponent<UILabel>("ItemText");
		m_itemConfirmBtn = GetChildComponent<UIButton>("BtnUseItem");
		m_tipBoard = GetChildComponent<Transform>("TipBoard");
		m_tipTxt = GetChildComponent<UILabel>("ItemTip");
		m_showitems = new int[]{(int)PurchasedItem.ItemInGame_Hammer,(int)PurchasedItem.ItemInGame_Extra10Moves,(int)PurchasedItem.ItemInGame_Rainbow, (int)PurchasedItem.ItemInGame_Exchange};
		for (int i = 0; i < m_showitems.Length; i++)
		{
			// The local copy gives each click lambda its own item; capturing the loop variable i
			// would bind every button to the final index.
			PurchasedItem item = (PurchasedItem)m_showitems[i];
			UIToolkits.AddChildComponentMouseClick(m_itemBtn[i].gameObject, () => ChooseUseItem(item));
			// Button sprite names must equal the enum member names.
			m_itemBtn[i].normalSprite = Enum.GetName(typeof(PurchasedItem), m_showitems[i]);
		}
		// Tapping the bubble shrinks it and deactivates it when the reverse tween ends.
		AddChildComponentMouseClick("IntroBoard", ()=>{
			m_introScale.PlayReverse();
			m_introScale.onFinished.Clear();
			EventDelegate.Set(m_introScale.onFinished, delegate(){m_introScale.gameObject.SetActive(false);});
		});
	}
	
	private void OnUseCancel()
	{
		HideUseItemState();
	}
	
	/// <summary>
	/// Clears the selection and UsingItem so the next show does not start in use mode.
	/// </summary>
	public override void OnHide ()
	{
		base.OnHide ();
		m_lastPressBtn = null;
		m_currentUseItemBtn = null;
		GlobalVars.UsingItem = PurchasedItem.None;
	}

	/// <summary>
	/// Flies the item's sprite from fromPos to the slot icon's screen position, then refreshes the
	/// counts and the free-item hint on arrival.
	/// </summary>
	public void AddGetItemParticle(PurchasedItem item, Vector2 fromPos)
	{
		Transform itemTrans = GetItemTransByItem(item);
		Vector2 toPos = UIToolkits.GetUIObjectScreenPos(itemTrans, CurCamera);
		FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISIngleSprite, item.ToString(), "FlyGameItem", fromPos, toPos, 0.0f, 0.0f, delegate() {
			UpdateItemButtons();
			UpdateFreeItemHint();
				
		});
	}

	enum UseItemResult
	{
		BlockMoving,
		NotEnoughMoney,
		Success,
		BuyItem,
	}
	/// <summary>
	/// Success only when play is running, moves are allowed and the user owns at least one. With
	/// zero items it hides the game UI, leaves UsingItem set to the wanted item, tags the purchase
	/// cart by game mode, opens the get-item popup and returns BuyItem.
	/// </summary>
	UseItemResult CheckUseItemState(PurchasedItem item)
	{
		if (GameLogic.Singleton.GetGameFlow() != TGameFlow.EGameState_Playing || !GameLogic.Singleton.IsMoveAble())
		{
			return UseItemResult.BlockMoving;
		}
		int itemCount = GameUserItemManager.Instance.GetItemCount(item);
		if (itemCount <= 0)
		{
			GameLogic.Singleton.HideUI();
			GlobalVars.UsingItem = item;
			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
			{
				PaymentManager.GetInstance().CartType = "InRiddle";
			}
			else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
			{
				PaymentManager.GetInstance().CartType = "InChallenge";
			}
			else
			{
				PaymentManager.GetInstance().CartType = "InGame";
			}	
			GameState.Instance.PopUpGetItemUI();
			return UseItemResult.BuyItem;
		}
		return UseItemResult.Success;
	}
	
	/// <summary>
	/// UpdateItemButtons runs first because the item board's visibility below depends on the
	/// m_itemCount it computes. All button tweens are rewound to forward with no finish handlers,
	/// so use mode starts from rest.
	/// </summary>
	public override void OnShow ()
	{
		base.OnShow ();
		UpdateItemButtons();
		if(GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
		{
			GetChildComponent<Transform>("Body").transform.localPosition = new Vector3(0,0,0);
		}
		for (int i = 0; i < m_btTweenPosion.Length; i++)
		{
			m_btTweenPosion[i].direction = AnimationOrTween.Direction.Forward;
			m_btTweenPosion[i].ResetToBeginning();
			m_btTweenPosion[i].onFinished.Clear();
		}

		if (m_itemCount > 0)
		{
			m_itemBoard.gameObject.SetActive(true);
		}
		else
		{
			m_itemBoard.gameObject.SetActive(false);
		}
		m_textBoard.transform.localPosition = new Vector3(532, 45);
		m_textBoard.gameObject.SetActive(false);
		m_textBoard.direction = AnimationOrTween.Direction.Forward;
		m_textBoard.ResetToBeginning();
		m_tipBoard.gameObject.SetActive(false);
		m_isLockItemUseBoard = false;
		m_isItemUsed = false;
	}

	/// <summary>
	/// -1 matches no slot, so tip frames on normal and time items go dark on the next refresh.
	/// </summary>
	public void Reset()
	{
		m_showingTip = -1;
		IsFreeItemUsed = false;
	}
	/// <summary>
	/// After 0.6 s, picks the first slot in m_showitems order whose time item has under 24 hours
	/// left; the loop breaks right after recording it. The bubble opens over that button only when
	/// the daily flag check returns true.
	/// </summary>
	public void AlertTimeOutItem()
	{
		Timer.AddDelayFunc(0.6f, ()=>{
			GameUserItemManager.GameUserItem mintimeItem = null;
			int mintagID = 0;
			for (int i = 0; i < m_showitems.Length; i++)
			{
				PurchasedItem item = (PurchasedItem)m_showitems[i];
				var timeitem = GameUserItemManager.Instance.GetTimeItem(item);
				if (timeitem != null)
				{
					if (timeitem.LeftTime.TotalHours < 24)
					{
						if (mintimeItem == null)
						{
							mintimeItem = timeitem;
							mintagID = i;
							break;
						}
						else
						{
							if (mintimeItem.LeftTime > timeitem.LeftTime)
							{
								mintimeItem = timeitem;
								mintagID = i;
								break;
							}
						}
					}
				}
				
			}
			if (mintimeItem != null)
			{
				if(LocalUser.Current.CheckEveryDayFlag("ItemCheckFlag" + mintimeItem.Item.ToInt()))
				{
					m_introScale.gameObject.SetActive(true);
					Vector3 target = m_introScale.transform.position;
					target.x = m_itemBtn[mintagID].transform.position.x;
					m_introScale.transform.position = target;
					UILabel intro = GetChildComponent<UILabel>("ItemIntro");
					intro.text = string.Format(Localization.Get("ItemHammerTimeOut"), Localization.Get("ItemName" + mintimeItem.Item.ToInt()));
					
					m_introScale.direction = AnimationOrTween.Direction.Forward;
					m_introScale.ResetToBeginning();
					m_introScale.PlayForward();
					m_introScale.onFinished.Clear();
					// After 5 s, shrinks the bubble only if it is still playing forward. A tap on
					// IntroBoard has already reversed it, so it would not reverse twice.
					Timer.AddDelayFunc(5.0f, delegate(){
						if (m_introScale.direction == AnimationOrTween.Direction.Forward)
						{
							m_introScale.PlayReverse();
							m_introScale.onFinished.Clear();
							EventDelegate.Set(m_introScale.onFinished, delegate()
							   {
								m_introScale.gameObject.SetActive(false);
							});
						}
					});
				}
			}
		});
	}

	/// <summary>
	/// Skipped once a free-box item has been used. Otherwise it points the bubble at the first slot
	/// holding two or more free-box items, with the same 5 s auto-close as AlertTimeOutItem.
	/// </summary>
	void UpdateFreeItemHint()
	{
		if(IsFreeItemUsed)
		{
			return;
		}
		for(int i = 0; i < m_showitems.Length; i++)
		{
			if(GameUserItemManager.Instance.GetItemCountByItemType((PurchasedItem)m_showitems[i], GameUserItemManager.UserItemType.FreeBox) >= 2)
			{
				m_introScale.gameObject.SetActive(true);
				Vector3 target = m_introScale.transform.position;
				target.x = m_itemBtn[i].transform.position.x;
				m_introScale.transform.position = target;
				UILabel intro = GetChildComponent<UILabel>("ItemIntro");
				intro.text = Localization.Get("UIGameBottomFreeItemTip");

				m_introScale.direction = AnimationOrTween.Direction.Forward;
				m_introScale.ResetToBeginning();
				m_introScale.PlayForward();
				m_introScale.onFinished.Clear();
				Timer.AddDelayFunc(5.0f, delegate(){
					if (m_introScale.direction == AnimationOrTween.Direction.Forward)
					{
						m_introScale.PlayReverse();
						m_introScale.onFinished.Clear();
						EventDelegate.Set(m_introScale.onFinished, delegate()
						                  {
							m_introScale.gameObject.SetActive(false);
						});
					}
				});
				break;
			}
		}
	}

	/// <summary>
	/// Returns true only when the board actually closed, that is when the last pressed button is
	/// the current one. An active exchange is cancelled before that check, even when false is
	/// returned.
	/// </summary>
	public bool HideUseItemState()
	{
		if (m_isLockItemUseBoard)
		{
			return false;
		}
		if(GlobalVars.UsingItem == PurchasedItem.ItemInGame_Exchange)
		{
			GameLogic.Singleton.CancelExchangeBlock();
		}
		if (m_lastPressBtn == m_currentUseItemBtn && m_currentUseItemBtn != null)
		{
			m_textBoard.PlayReverse();
			m_itemBoard.PlayReverse();
			foreach (var btpos in m_btTweenPosion)
			{
				btpos.PlayReverse();
			}
			
			m_lastPressBtn = null;
			TweenPosition pos = m_currentUseItemBtn.GetComponent<TweenPosition>();
			// After the reverse, the tween's timing goes back to 0.1 s with no delay, so a speed
			// set by ChangeToUseItemState does not stick.
			EventDelegate.Set(pos.onFinished, delegate()
			{
				pos.duration = 0.1f;
				pos.delay = 0;
			});
			GlobalVars.UsingItem = PurchasedItem.None;
			UIWindow window = UIWindowManager.Singleton.GetUIWindow<UIGameBackground>();
			UITweener backobj = null;
			// Normal and riddle modes use Background1 and UIGameHead; challenge mode uses
			// Background2 and UIGameChallengeHead, mirroring ChangeToUseItemState.
			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
			{
				backobj = window.GetChildComponent<UITweener>("Background1");
				window.GetChildComponent<UITweener>("Background2").gameObject.SetActive(false);
				UIWindowManager.Singleton.GetUIWindow<UIGameHead>().ShowWindow();
			}
			else
			{
				backobj = window.GetChildComponent<UITweener>("Background2");
				window.GetChildComponent<UITweener>("Background1").gameObject.SetActive(false);
				UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().ShowWindow();
			}
			backobj.PlayReverse();
			HudManager.Instance.JustShowMainMenu();
			IsItemShown = false;
			return true;
		}
		return false;
	}
	
	public void ChangeToUseItemState()
	{
		m_ItemText.text = Localization.Get("Use_" + GlobalVars.UsingItem.ToString());
		// Hammer, rainbow and exchange are applied by tapping the board through SelectTarget, so
		// they get no confirm button. Other items confirm through OnUseItemConfirm.
		if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Hammer || GlobalVars.UsingItem == PurchasedItem.ItemInGame_Rainbow || GlobalVars.UsingItem == PurchasedItem.ItemInGame_Exchange)
		{
			m_itemConfirmBtn.gameObject.SetActive(false);
		}
		else
		{
			m_itemConfirmBtn.gameObject.SetActive(true);
		}
		for (int i = 0; i < m_btTweenPosion.Length; i++)
		{
			TweenPosition btpos = m_btTweenPosion[i];
			Vector3 from = m_btFrom[i];
			// The chosen button slides left by i*105 over (i+1)*0.06 s after 0.1 s. Example: slot
			// 2 moves 210 units in 0.18 s. Every other button drops 150 units in 0.1 s.
			if (btpos.transform == m_currentUseItemBtn.transform)
			{
				btpos.from = from;
				btpos.to = new Vector3(from.x - i * 105, from.y, from.z);
				btpos.delay = 0.1f;
				btpos.duration = (i + 1) * 0.06f;
				// When the slide ends, the other buttons get a 0.1 s delay so they rise after it
				// on reverse, and the instruction and item boards slide in.
				EventDelegate.Set(btpos.onFinished, delegate()
				                  {
					btpos.delay = 0;
					foreach (var p2 in m_btTweenPosion)
					{
						if (p2.transform != btpos.transform)
						{
							p2.delay = 0.1f;
						}
					}
					m_textBoard.transform.gameObject.SetActive(true);
					m_textBoard.PlayForward();
					m_itemBoard.PlayForward();
					btpos.onFinished.Clear();
				});
			}
			else
			{
				btpos.from = from;
				btpos.to = new Vector3(from.x, from.y - 150.0f, from.z);
				btpos.duration = 0.1f;
				btpos.delay = 0;
			}
			btpos.PlayForward();
		}
		
		// Bound on every entry; OnUseItemConfirm empties the click list after use.
		UIToolkits.AddChildComponentMouseClick(m_itemConfirmBtn.gameObject, OnUseItemConfirm);
		UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().ShowDark();
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
		{
			UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().HideWindow(false);
		}
		else
		{
			UIWindowManager.Singleton.GetUIWindow<UIGameHead>().HideWindow(false);
		}
		HudManager.Instance.HideAllItem(false);
		IsItemShown = true;
		m_isItemUsed = false;
	}
	
	/// <summary>
	/// Ignored while the head window is animating in or out. The item must be one of m_showitems,
	/// because its index selects the button.
	/// </summary>
	public void ChooseUseItem(PurchasedItem item)
	{
		UIWindowStateEnum state;
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
		{
			state = UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().uiWindowState;
		}
		else
		{
			state = UIWindowManager.Singleton.GetUIWindow<UIGameHead>().uiWindowState;
		}
		if (state == UIWindowStateEnum.PlayingHideEffect || state == UIWindowStateEnum.PlayingShowEffect)
		{
			return;
		}
		int i = Array.IndexOf(m_showitems, (int)item);
		m_currentUseItemBtn = m_itemBtn[i];
		// Resetting the first exchange cell makes the next board tap exchange step one.
		m_exchangeFirstPos = Position.UnAvailablePos;
		UseItemResult buyResult = CheckUseItemState(item);
		if (buyResult != UseItemResult.Success)
		{
			m_currentUseItemBtn = null;
			m_lastPressBtn = null;
			return;
		}
		GlobalVars.UsingItem = item;
		m_lastPressBtn = m_currentUseItemBtn;
		ChangeToUseItemState();
	}
	
	public Transform GetItemTransByItem(PurchasedItem item)
	{
		int i = Array.IndexOf(m_showitems, (int)item);
		return m_itemBtn[i].transform.FindChild<UISprite>("ItemIcon").transform;
	}
	
	/// <summary>
	/// Consumes one of UsingItem without a board target, plays the resort effect for that item, and
	/// clears UsingItem.
	/// </summary>
	public void UseNotTargetItem()
	{
		GameUserItemManager.ItemEvent = "InGameUse";
		GameUserItemManager.Instance.UseItem(GlobalVars.UsingItem, 1);
		if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Resort)
		{
			GameLogic.Singleton.PlayAutoResortEffect();
		}
		GlobalVars.UsingItem = PurchasedItem.None;
	}
	
	void OnUseItemConfirm()
	{
		UseNotTargetItem();
		UpdateItemButtons();
		// The handler list is emptied before closing; ChangeToUseItemState binds it again.
		m_itemConfirmBtn.onClick.Clear();
		HideUseItemState();
	}
	
	/// <summary>
	/// Unlock needs FinishedStageCount &gt;= UnLockStage, but developer and challenge modes unlock
	/// everything. Normal items show their count, or "+" at zero. Other types show a type icon and
	/// the count on the free background, with frames lit for pet and free-box items.
	/// </summary>
	public void UpdateItemButtons()
	{
		m_itemCount = 0;
		for (int i = 0; i < m_showitems.Length; i++)
		{
			bool NotUnlockYet = LocalUser.Current.FinishedStageCount < CapsConfig.GameItems[m_showitems[i]].UnLockStage;
			if (GlobalVars.DeveloperMode)
			{
				NotUnlockYet = false;
			}
			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
			{
				NotUnlockYet = false;
			}
			var itemData = GameUserItemManager.Instance.GetItem((PurchasedItem)m_showitems[i]);
			if (NotUnlockYet)
			{
				m_itemBtn[i].transform.gameObject.SetActive(false);
			}
			else
			{
				m_itemBtn[i].gameObject.SetActive(true);
				m_itemCount++;
				int count = GameUserItemManager.Instance.GetItemCountByItemType(itemData.Item, itemData.Type);
				if (itemData.Type == GameUserItemManager.UserItemType.Normal)
				{
					// The frame of the slot currently tipped by ShowTip stays lit.
					if(i != m_showingTip)
					{
						m_itemframes[i].gameObject.SetActive(false);
					}
					if(GameEnviroment.Instance.CurSkin != SkinName.CookieBlast)
					{
						m_freeItemLabel[i].AttachLabel.applyGradient = true;
					}
					UIToolkits.FindComponent<UISprite>(m_freeItemLabel[i].transform, "CountBoard").spriteName = "item-unmber-bg";
					if (count == 0)
					{
						m_freeItemLabel[i].SetNumberRapid(0);
						m_freeItemLabel[i].AttachLabel.text = "+";
					}
					else
					{
						m_freeItemLabel[i].AttachLabel.text = count.ToString();
					}
					m_typeIcon[i].gameObject.SetActive(false);
				}
				else
				{
					m_typeIcon[i].gameObject.SetActive(true);
					if (itemData.Type == GameUserItemManager.UserItemType.PetItem)
					{
						m_itemframes[i].gameObject.SetActive(true);
						m_typeIcon[i].spriteName = "Icon_Companions";
					}
					else if (itemData.Type == GameUserItemManager.UserItemType.Time)
					{
						if(i != m_showingTip)
						m_itemframes[i].gameObject.SetActive(false);
						m_typeIcon[i].spriteName = "Icon_LimitedTime";
					}
					else if (itemData.Type == GameUserItemManager.UserItemType.FreeBox)
					{
						m_itemframes[i].gameObject.SetActive(true);
						m_typeIcon[i].spriteName = Localization.Get("ImgFreeItem");
					}
					m_freeItemLabel[i].SetNumberRapid(count);
					UIToolkits.FindComponent<UISprite>(m_freeItemLabel[i].transform, "CountBoard").spriteName = "item-free-unmber-bg";
				}
			}
		}
		m_tipBoard.gameObject.SetActive(false);
	}
	/// <summary>
	/// Handles a board tap during use mode. With no items left it just closes the board.
	/// </summary>
	public void SelectTarget(Position pos)
	{
		if (m_isItemUsed)
		{
			return;
		}
		var userItem = GameUserItemManager.Instance.GetItem(GlobalVars.UsingItem);
		if (userItem.Count > 0)
		{
			GameLogic.Singleton.ClearHelpPoint();
			if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Hammer)
			{
				if(GameLogic.Singleton.CanHammerEat(pos))
				{
					GameBlock block = (GameBlock)GameLogic.Singleton.m_blockArea.GetBlock(pos);
					if( block != null)
					AddEffect("Effects/itemhammer", block.m_blockTransform.position, true);
					else
					{
						Transform trans = GameLogic.Singleton.GetBackTrans(pos);
						if(trans != null)
							AddEffect("Effects/itemhammer", trans.position, true);
					}
					m_isItemUsed = true;
					// The hammer effect plays first; the block is eaten and the item consumed 0.5
					// s later.
					Timer.AddDelayFunc(0.5f, () =>
					{
						GameLogic.Singleton.HammerEat(pos);
						UseItem(userItem);
					});
				}
				return;
			}
			else if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Rainbow)
			{
				LogicBlock block = GameLogic.Singleton.m_blockArea.GetBlock(pos);
				if (block == null)
				{
					return;
				}
				// The rainbow removes every block of the tapped block's color; an empty cell does
				// nothing.
				AddEffect("Effects/CookyboxEffect",Vector3.zero,false);
				GameLogic.Singleton.ItemEatAColor(block.color);
				UseItem(userItem);		
				
			}
			else if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Exchange)
			{
				// Exchange takes two taps. Tapping the first cell again cancels; a different cell
				// locks the board until the swap callback consumes the item.
				if (m_exchangeFirstPos.IsAvailable() == false)
				{
					m_exchangeFirstPos = pos;
					GameLogic.Singleton.SelectFirstExchangeBlock(pos);
					m_ItemText.text = Localization.Get("Use_" + GlobalVars.UsingItem.ToString() + "Step2");
				}
				else
				{
					if (pos.Equals(m_exchangeFirstPos))
					{
						GameLogic.Singleton.CancelExchangeBlock();
						HideUseItemState();
						return;
					}
					else
					{
						m_isLockItemUseBoard = true;
						GameLogic.Singleton.SelectSecondExchangeBlock(pos, delegate()
						{
							m_isLockItemUseBoard = false;
							UseItem(userItem);
						});
					}
				}
				
			}
		}
		else
		{
			HideUseItemState();
		}
	}
	
	/// <summary>
	/// The free-box count is read before consumption, so using a free item stops later free-item
	/// hints. UsingItem is cleared before HideUseItemState, so that method does not cancel an
	/// exchange here.
	/// </summary>
	private void UseItem(GameUserItemManager.GameUserItem userItem)
	{
		if (GameUserItemManager.Instance.GetItemCountByItemType(GlobalVars.UsingItem, GameUserItemManager.UserItemType.FreeBox) > 0)
		{
			IsFreeItemUsed = true;
		}
		GameUserItemManager.ItemEvent = "InGameUse";
		GameUserItemManager.Instance.UseItem(GlobalVars.UsingItem, 1);
		LocalUser.Current.GameStatistics.GetStageStatistics().UserItem(GlobalVars.UsingItem);	
		if (userItem.Type == GameUserItemManager.UserItemType.PetItem)
		{
			PetObj pet = PetManager.Singleton.GetPetByItem(GlobalVars.UsingItem);
			var challengewindner = UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>();
			challengewindner.RefreshPetCollectPorgress(pet.petData.collectColor);
		}
		UpdateItemButtons();
		GlobalVars.UsingItem = PurchasedItem.None;
		HideUseItemState();
	}

	/// <summary>
	/// Picks which slot to tip from the stage's collect goals. Exchange comes first when nut or
	/// special-block goals exist, then rainbow for hidden-color goals, then hammer. The choice maps
	/// to slots 3, 2 and 0; nothing is shown if none are unlocked.
	/// </summary>
	public void ShowTip()
	{
		StageData data = GameLogic.Singleton.PlayingStageData;
		bool hasExchange = false;
		bool hasSpecial = false;
		bool hasBaseColor = false;
		for (int i =0;i < data.CollectSpecial.Length;++i)
		{
			if(data.CollectColors[i] >= TBlockColor.Special_V && data.CollectColors[i] <= TBlockColor.Special_DoubleBomb)
			{
				hasSpecial = true;
				break;
			}
		}
		for (int i =0;i < data.CollectColors.Length;++i)
		{
			if(data.CollectColors[i] >= TBlockColor.Biju_Hidden1 && data.CollectColors[i] <= TBlockColor.Biju_Hidden6)
			{
				hasBaseColor = true;
			}
			if(data.CollectColors[i] == TBlockColor.Nut1 || data.CollectColors[i] == TBlockColor.Nut2)
			{
				hasExchange = true;
			}
		}
		
		PurchasedItem item = PurchasedItem.None;
		if((hasExchange || hasSpecial) && IsItemUnlocked(PurchasedItem.ItemInGame_Exchange))
		{
			item =  PurchasedItem.ItemInGame_Exchange;
		}
		else if(hasBaseColor && IsItemUnlocked(PurchasedItem.ItemInGame_Rainbow))
			item = PurchasedItem.ItemInGame_Rainbow;
		else if(IsItemUnlocked(PurchasedItem.ItemInGame_Hammer))
			item = PurchasedItem.ItemInGame_Hammer;
		
		switch(item)
		{
		case PurchasedItem.ItemInGame_Hammer:
			ShowTip(0);
			break;
		case PurchasedItem.ItemInGame_Rainbow:
			ShowTip(2);
			break;
		case PurchasedItem.ItemInGame_Exchange:
			ShowTip(3);
			break;
		}
	}
		
	/// <summary>
	/// m_showingTip is recorded before the early return, so a later refresh keeps this slot's
	/// frame. The tip is skipped while any frame is lit. The board hides after 3 s and the frame
	/// stays on.
	/// </summary>
	private void ShowTip(int id)
	{
		m_showingTip = id;
		for(int i = 0; i < m_itemframes.Length; i++)
		{
			if(m_itemframes[i].gameObject.activeSelf)
			{
				return;
			}
		}
		Transform tag = GetChildComponent<Transform>("TipTag" + id);
		m_tipBoard.gameObject.SetActive(true);
		Vector3 target = m_tipBoard.position;
		target.x = tag.position.x;
		m_tipBoard.position = target;
		m_tipTxt.text = string.Format(Localization.Get("UIGameBottomItemTip"), Localization.Get("ItemName" + m_showitems[id]));
		m_itemframes[id].gameObject.SetActive(true);
		Timer.AddDelayFunc(3, () =>
		{
			HideTip(id);
		});
	}

	public void HideTip(int id)
	{
		m_tipBoard.gameObject.SetActive(false);
	}

	/// <summary>
	/// Unlike UpdateItemButtons, this applies no developer-mode or challenge-mode override.
	/// </summary>
	bool IsItemUnlocked(PurchasedItem item)
	{
		return LocalUser.Current.FinishedStageCount >= CapsConfig.GameItems[(int)item].UnLockStage;
	}
	
	/// <summary>
	/// Parents the loaded prefab to the window root. Without isSetPosition it is placed at local
	/// (Width/2, Height/2); otherwise at the given world position. It is destroyed after 3 s, and
	/// m_currentEffect exposes it until then.
	/// </summary>
	private void AddEffect(string name, Vector3 position, bool isSetPosition = false)
	{
		UnityEngine.Object p = Resources.Load(name);
		GameObject obj = Instantiate(p) as GameObject;
		obj.transform.parent = mUIObject.transform;
		obj.transform.localScale = Vector3.one;
		if (!isSetPosition)
		{
			obj.transform.localPosition = new Vector3(BaseApplication.BaseSingleton.Width / 2,BaseApplication.BaseSingleton.Height / 2);
		}
		else
		{
			obj.transform.position = position;
		}
		m_currentEffect = obj.transform;
		Timer.AddDelayFunc(3.0f, delegate()
		                   {
			m_currentEffect = null;
			Destroy(obj);
		});
	}

}

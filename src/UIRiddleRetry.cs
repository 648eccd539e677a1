/*
 * Builds a scrollable list with one row per riddle level by cloning a template row, and redraws
 * every row each time the window is shown. Each row shows its 1-based level number, a star
 * fraction and a state-specific riddle widget copied from the hidden "Riddles" templates. Rows in
 * the OPENING state register their countdown label in m_refreshTime. OnUpdate re-renders those
 * labels every frame, and OnHide empties the list. Clicking either play button closes the popup
 * and passes the level to RiddleManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRiddleRetry : UIWindow
{
    UIScrollView m_list;
	Transform m_riddles;

	/// <summary>
	/// Row transforms indexed by 0-based level; entry 0 is the template row itself rather than a
	/// clone.
	/// </summary>
	List<Transform> m_items = new List<Transform>();
	/// <summary>
	/// Countdown labels to tick each frame, filled by RefreshRiddleTime while Refresh runs.
	/// </summary>
	List<RefreshTime> m_refreshTime = new List<RefreshTime>();

	public override void OnCreate()
	{
		base.OnCreate();
		m_list = this.GetChildComponent<UIScrollView>("List");
		
		m_riddles = this.GetChildComponent<Transform>("Riddles");
		
		Transform firstItem = m_list.transform.Find("Item");
		float startY = firstItem.localPosition.y;
		m_items.Add(firstItem);
		// The template serves as row 0, and every other row is a clone placed 160 units below the
		// one before it; e.g. with startY 100, row 2 sits at 100 - 2*160 = -220.
		for(int i = 0; i < RiddleManager.Singleton.GetRiddleTotoalCount(); i++)
		{
			if (i != 0)
			{
				GameObject go = UnityEngine.Object.Instantiate(firstItem.gameObject) as GameObject;
				go.transform.parent = m_list.transform;
				go.transform.localPosition = firstItem.localPosition;
				go.transform.localScale = Vector3.one;
				
				go.transform.LocalPositionY(startY - i * 160);
				
				m_items.Add(go.transform);
			}
			
			UIButton btn1 = m_items[i].FindChild<UIButton>("PlayBtn");
			UIButton btn2 = m_items[i].FindChild<UIButton>("Play2Btn");
			
			// Copied into a per-iteration local so each lambda keeps its own row index instead of
			// sharing the loop variable.
			int index = i;
			btn1.gameObject.AddChildComponentMouseClick(() => { OnPlayClick(index); });
			btn2.gameObject.AddChildComponentMouseClick(() => { OnPlayClick(index); });
		}
		
		AddChildComponentMouseClick("CloseBtn", ()=>{
			LoginState.Instance.ClosePopUpWindow ();
		});
	}
	
	public override void OnShow()
	{
		base.OnShow();
		
		// Scrolling is switched off while the tutorial window is visible.
		m_list.enabled = !UIWindowManager.Singleton.IsVisible<UIFTUE>();
		
		// Refresh appends countdown entries, and OnHide clears them, so repeated shows do not
		// stack duplicate entries.
		for (int i = 0; i < m_items.Count; i++)
		{
			Refresh(i);
		}
	}
	
	public override void OnHide()
	{
		base.OnHide();
		
		m_refreshTime.Clear();
	}
	
	public override void OnUpdate()
	{
		base.OnUpdate();
		
		for (int i = 0; i < m_refreshTime.Count; ++i)
		{
			m_refreshTime[i].time.text = RiddleManager.Singleton.GetCountDownLeftTime(m_refreshTime[i].level).GetTimeCountDownString();
		}
	}

	public void Refresh(int index)
	{
		Transform item = m_items[index];
		NumberDrawer level = item.FindChild<NumberDrawer>("NumberId");
		UIButton unlock = item.FindChild<UIButton>("PlayBtn");
		FractionNumber stars = item.FindChild<FractionNumber>("NumberStar");
		Transform riddle = item.FindChild<Transform>("Riddle");
		// Rows are 0-based while RiddleManager levels are 1-based, hence index + 1 throughout.
		RiddleManager.LevelState state = RiddleManager.Singleton.GetLevelState(index + 1);

		level.SetNumberRapid(index + 1);
		// Only PlayBtn is toggled; it is clickable in every state except NOT_ARRIVED.
		if (state != RiddleManager.LevelState.NOT_ARRIVED)
		{
			unlock.isEnabled = true;
		}
		else
		{
			unlock.isEnabled = false;
		}


		
		int gold, silver, bronze;
		RiddleManager.Singleton.GetSubLevelStar(index + 1, out gold, out silver, out bronze);
		// Sum of gold, silver and bronze sub-level stars shown against a fixed total of 9; e.g.
		// 2+1+0 displays 3/9.
		int starIndex = gold + silver + bronze;
		int totalStar = 9;
		
		stars.SetNumber(starIndex, totalStar);
		
		// The previous widget is destroyed before a fresh copy of the template named "Riddle" plus
		// the state's integer value is placed in the slot.
		NGUITools.DestroyChildren(riddle);
		Transform stateRiddle = m_riddles.Find("Riddle" + state.ToInt());
		GameObject go = UnityEngine.Object.Instantiate(stateRiddle.gameObject) as GameObject;
		go.transform.parent = riddle;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		go.SetActive(true);
		
		// Passes the shared list so that an OPENING row's countdown label gets ticked by OnUpdate.
		RefreshRiddle(go.transform, m_refreshTime, state, index);
	}
	
	void OnPlayClick(int index)
	{
		LoginState.Instance.ClosePopUpWindow();
		RiddleManager.Singleton.OnRiddleStageClick(index + 1);
	}
	
	/// <summary>
	/// Static, so the caller supplies the countdown list; CAN_OPEN needs nothing beyond the copied
	/// template.
	/// </summary>
	public static void RefreshRiddle(Transform riddle, List<RefreshTime> refreshTimeList, 
	                          RiddleManager.LevelState state, int index)
	{
		switch (state)
		{
			case RiddleManager.LevelState.NOT_ARRIVED:
				RefreshRiddleNotArrived(riddle, index);
				break;
			case RiddleManager.LevelState.LOCKED:
				RefreshRiddleProgress(riddle, index);
				break;
			case RiddleManager.LevelState.CAN_NOT_OPEN:
				RefreshRiddleStar(riddle, index);
				// Always passes false, so this state shows the not-enough-stars text.
				RefreshRiddleCanGet(riddle, false);
				break;
			case RiddleManager.LevelState.CAN_OPEN:
				break;
			case RiddleManager.LevelState.OPENING:
				RefreshRiddleTime(riddle, refreshTimeList, index);
				break;
		}
	}
	
	static void RefreshRiddleNotArrived(Transform riddle, int index)
	{
		UILabel unlockLabel = riddle.FindChild<UILabel>("UnlockLevelTxt");
		unlockLabel.text = string.Format(Localization.Get("UIRiddleUnlockLevel"), RiddleManager.Singleton.GetOpenStage(index + 1));
	}

	static void RefreshRiddleProgress(Transform riddle, int index)
	{
		UISprite state = riddle.FindChild<UISprite>("State");
		// The sprite name suffix is the player's stored progress value for this riddle.
		state.spriteName = "MapPuzzleMark" + LocalUser.Current.RiddleProgress[index];
	}

	static void RefreshRiddleStar(Transform riddle, int index)
	{
		UILabel starCount = riddle.FindChild<UILabel>("StarCount");
		// Shows the player's total stars across all stages against the star requirement of this
		// riddle level.
		int starCur = LocalUser.Current.TotalStar;
		int starMax = RiddleManager.Singleton.GetTotalStar(index + 1);

		starCount.text = starCur + "/" + starMax;
	}
	
	static void RefreshRiddleCanGet(Transform riddle, bool b)
	{
		UILabel unlockLabel = riddle.FindChild<UILabel>("UnlockTxt");
		
		if (b)
		{
			unlockLabel.text = Localization.Get("UIRiddleRetryCanOpen");
		}
		else
		{
			unlockLabel.text = Localization.Get("UIRiddleRetryNotEnoughStar");
		}
	}
	
	/// <summary>
	/// Sets the label at once so it is not blank before the first OnUpdate, then records it with
	/// its 1-based level.
	/// </summary>
	static void RefreshRiddleTime(Transform riddle, List<RefreshTime> refreshTimeList, int index)
	{
		UILabel countDown = riddle.FindChild<UILabel>("CountDown");
		countDown.text = RiddleManager.Singleton.GetCountDownLeftTime(index + 1).GetTimeCountDownString();
		
		RefreshTime refreshTime = new RefreshTime();
		refreshTime.level = index + 1;
		refreshTime.time = countDown;
		
		refreshTimeList.Add(refreshTime);
	}
	
	public struct RefreshTime
	{
		public UILabel time;
		public int level;
	}
}

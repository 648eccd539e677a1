/*
 * Drives the map screen for this skin on top of the shared MapController, changing how stage
 * points, blockers, riddle stages and the stage-open egg effect look after the base class has done
 * its own refresh. Most overrides call the base method first and then adjust child objects that
 * they find by name under the given transforms. The egg particle is created hidden whenever the
 * map area changes. ShowStageEffect only moves it and raises a flag, and the next OnUpdate shows
 * it for three seconds and clears the flag, so each request plays it once.
 */
using UnityEngine;
using static UnityEngine.Object;
using System;
using System.Linq;
using GameAnalyticsSDK.Wrapper;

public class CookyMapController : MapController {
	private GameObject m_stageBrokeEffect;
	private GameObject m_eggParticle;
	private bool m_isShowStageOpenEffect;
	/// <summary>
	/// Registers this object as the shared map instance and sets the head offsets that this skin
	/// uses.
	/// </summary>
	public CookyMapController() {
		Instance = this;
		HeadYOffset = 6;
		HeadZOffset = 4;
		HeadXOffset = 0;
	}

	#region refresh functions
	public override void RefreshStageSprites(int stageNum, Transform stageTrans) {
		base.RefreshStageSprites(stageNum, stageTrans);
		MeshAtlas p = UIToolkits.FindComponent<MeshAtlas>(stageTrans, "Point");
		// Stage numbers are 1-based, so stage 1 reads slot 0 of the star array.
		int num = LocalUser.Current.StageStars[stageNum - 1];
		// A stage listed in the hard-stage config gets the "_hard" sprite variant, so stage 5 with
		// 2 stars becomes "MapPointStar2_hard" and an ordinary stage becomes "MapPointStar2".
		if (CapsConfig.HardStages.Count(t => t.StageNum == stageNum) > 0) {
			p.spriteName = "MapPointStar" + num + "_hard";
		} else {
			p.spriteName = "MapPointStar" + num;
		}
	}
	protected override void PlayStageDisplayEffect(int stage) {
		base.PlayStageDisplayEffect(stage);
		// The sound, the stage refresh and the help are held back half a second after the base
		// display effect starts.
		Timer.AddDelayFunc(0.5f, () => {
			AudioController.Play("BoardOut");
			RefreshStage(stage);
			SetStageHelp(true);
		});
	}
	#endregion
	public override void OnChangeMapArea(int index) {
		base.OnChangeMapArea(index);
		// Each area change creates a new egg particle under the current 3D map, kept inactive
		// until a stage-open effect asks for it.
		var eggParticlePrefab = Resources.Load("Effects/EggEffect");
		m_eggParticle = Instantiate(eggParticlePrefab) as GameObject;
		m_eggParticle.transform.parent = m_map3DObj.transform;
		m_eggParticle.transform.localScale = Vector3.one;
		m_eggParticle.transform.localPosition = Vector3.zero;
		m_eggParticle.SetActive(false);

	}

	public override void OpenBlock() {
		base.OpenBlock();
		// Closes the open popup before showing the flash window over the map.
		BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
		var flash = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIFlash", UIWindowManager.Anchor.Center, false, true);
		flash.ShowWindow();

	}

	protected override void RefreshCurrentBlocker(Transform blocktrans, int blockStage, MapController.BlockerState state) {
		base.RefreshCurrentBlocker(blocktrans, blockStage, state);
		Transform begin = null,end = null;
		end = UIToolkits.FindComponent<Transform>(blocktrans, "Point");
		// Turns the blocker's place in the current map's blocker list into a 1-based suffix, so
		// the first blocker in the list pairs with "Blocker1Passed".
		int index = CapsConfig.MapBlockers[m_curMapIndex].FindIndex(p => p.Stage == blockStage) + 1;
		begin = UIToolkits.FindComponent<Transform>(m_curMapAreaObj.transform, "Blocker" + index + "Passed");
		// Not arrived hides both markers, passed shows only the passed marker and hides the
		// blocker itself, and available shows only the blocker's own point.
		if (state == BlockerState.NotArrived) {
			end.gameObject.SetActive(false);
			begin.gameObject.SetActive(false);
		} else if (state == MapController.BlockerState.Passed) {
			end.gameObject.SetActive(false);
			begin.gameObject.SetActive(true);
			blocktrans.gameObject.SetActive(false);
		} else if (state == MapController.BlockerState.Available) {
			begin.gameObject.SetActive(false);
			end.gameObject.SetActive(true);
		}
	}

	public override TimeNumber3D RefreshRiddleStage(Transform parent,int level) {
		base.RefreshRiddleStage(parent, level);
		RiddleManager.LevelState state = RiddleManager.Singleton.GetLevelState(level);
		// The prefab path comes from the state's integer value, so each level state has its own
		// riddle prefab.
		var riddleObjPrefab = Resources.Load("StartObjects/Riddle/Riddle" + state.ToInt()) as GameObject;
		var riddleObj = Instantiate(riddleObjPrefab) as GameObject;
		riddleObj.transform.parent = parent;
		riddleObj.transform.localPosition = Vector3.zero;
		riddleObj.transform.localScale = Vector3.one;
		riddleObj.transform.localRotation = Quaternion.Euler(0, 0, 0);

		switch (state) {
		case RiddleManager.LevelState.LOCKED:
			// Locked and not-yet-openable riddles both show a puzzle mark chosen by the saved
			// progress for the 1-based level.
			int progress = LocalUser.Current.RiddleProgress[level -1];
			MeshAtlas mark = riddleObj.transform.FindChild<MeshAtlas>("State1");
			mark.spriteName = "MapPuzzleMark" + progress;
			break;
		case RiddleManager.LevelState.CAN_NOT_OPEN:
			var fraction = riddleObj.transform.FindChild<FractionNumber3D>("NumberStar");
			int curTotalStar = LocalUser.Current.TotalStar;
			// Shows the player's total stars against the stars the level needs.
			int needTotalStar =  RiddleManager.Singleton.GetTotalStar(level);
			fraction.SetNumber(curTotalStar,needTotalStar);

			int progress2 = LocalUser.Current.RiddleProgress[level -1];
			MeshAtlas mark2 = riddleObj.transform.FindChild<MeshAtlas>("State1");
			mark2.spriteName = "MapPuzzleMark" + progress2;

			break;
		case RiddleManager.LevelState.OPENING:
			var time = riddleObj.transform.FindChild<TimeNumber3D>("NumberTime");
			time.SetSecond(RiddleManager.Singleton.GetCountDownLeftTime(level));
			// Only an opening riddle returns its countdown display so that the caller can keep
			// updating it, and every other state returns null.
			return time;
		}
		return null;
	}

	public override void RefreshRiddleFTUE(Transform riddle,int stage) {
		if(riddle == null) {
			return;
		}
		base.RefreshRiddleFTUE(riddle, stage);
		// Stage -1 removes the guide pointer next to the riddle.
		if(stage == -1) {//clear ftue
			Transform point = riddle.parent.Find("RiddlePoint");
			if(point != null) {
				Destroy(point.gameObject);
			}
		} else {
			Transform parent = riddle.parent;
			Transform point = parent.Find("RiddlePoint");
			// Reuses an existing pointer under the same parent, or creates one and names it so
			// that the lookup above finds it later.
			if(point == null) {
				var pointPrefab = Resources.Load("StartObjects/Riddle/RiddlePoint") as GameObject;
				point = Instantiate(pointPrefab).transform;
				point.name = "RiddlePoint";
			}
			point.transform.parent = parent;
			// Copies the riddle's local position, scale and rotation so that the pointer sits
			// exactly over the riddle.
			point.transform.localPosition = riddle.localPosition;
			point.transform.localScale = riddle.localScale;
			point.transform.localRotation = riddle.localRotation;
		}
	}

	public override void ShowStageEffect(int num) {
		// Only places the particle and sets the flag, and the next OnUpdate shows it.
		m_isShowStageOpenEffect = true;
		int index = GetIndexFromStageNum(num);
		if(m_eggParticle != null) {
			m_eggParticle.transform.position = m_mapStages[index].position;
		}
	}

	protected override void OnUpdate() {
		if(m_isShowStageOpenEffect) {
			if(m_eggParticle != null) {
				m_eggParticle.gameObject.SetActive(true);
				// Hides the particle again three seconds after it is shown.
				Timer.AddDelayFunc(3f, () => {
					m_eggParticle.gameObject.SetActive(false);
				});
			}else{
				Debug.LogError("EggParticle is Null");
			}
			// Clearing the flag stops the effect from being started again on later updates.
			m_isShowStageOpenEffect = false;
		}
	}
}

/*
 * Runs the 3D stage map. It loads one area prefab at a time and lays out its stage buttons,
 * blockers, portals, reward boards and friend heads from the local user's progress. It moves the
 * player's head and the camera across them. Init gathers the scene references and loads the area
 * that holds the user's available stage, and ChangeMapArea swaps area prefabs and re-runs the
 * refresh methods. A head move is defined by moveFrom, moveTo, m_moveToType and a start time:
 * Update interpolates the head for HeadMoveTime seconds, then OnMoveHeadEnd runs the first-use
 * (FTUE) checks and, after a delay, the follow-up action for that move type. The camera only
 * scrolls along local z, through m_targetZ, which is clamped to m_startPos..m_endPos, set by drags
 * and CameraMoveTo, and eased toward each frame; virtual hooks let subclasses add their own
 * visuals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HedgehogTeam.EasyTouch;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Map controller.
/// Control:
///     Moving from one stage to another, play animation
///     
/// </summary>
public class MapController
{
    /// <summary>
    /// Stage and START share the value of None, so every check against None also matches them, and
    /// the head counts as idle in all three cases.
    /// </summary>
    public enum MoveFlow
    {
        None,
        MoveToStage,
        /// <summary>
        /// When this is the move type, OnMoveHeadEnd adds 1000 to the arrival stage to look up the
        /// blocker's reward board, matching the stage+1000 keys used in RefreshBlocker.
        /// </summary>
        MoveToBlocker,
        MoveToPortal,
        StartMapFtue,
        /// <summary>
        /// While this is set, Update locks the back button and stops easing the camera, leaving the
        /// camera tween started in BirdFly in control.
        /// </summary>
        FlyBird,
        // the head stands at its stage, no move going on (MapUI/CookyMapUI pop queued windows then)
        Stage = None,
        START = None
    }


    /// <summary>
    /// Assigned by the constructor, so the most recently constructed controller is the one that
    /// static callers reach.
    /// </summary>
    public static MapController Instance;
    /// <summary>
    /// Added to a stage position only by MoveToStage when the stage is in the current area; a stage
    /// at z 100 gives a camera target of 125 before clamping to m_endPos.
    /// </summary>
    private readonly Vector3 MAP_CAMERA_OFFSET = new Vector3(0, 0f, 25f);
    /// <summary>
    /// Length in seconds of one head move; Update plays the stage display effect at 70% of it (0.7
    /// s) and ends the move once elapsed time exceeds it.
    /// </summary>
    private static readonly float HeadMoveTime = 1.0f;
    
    /// <summary>
    /// Reward descriptions filled once by LoadLevelReward, keyed by stage number for stage rewards
    /// and by stage + 1000 for blocker rewards.
    /// </summary>
    private Dictionary<int, LevelRewards> m_levelRewardsMap = new Dictionary<int, LevelRewards>();
    /// <summary>
    /// Reward board objects that have been spawned, under the same keys as m_levelRewardsMap;
    /// entries are removed when the head arrives and the dictionary is cleared on each area change
    /// because the boards live under the old area object.
    /// </summary>
    private Dictionary<int, GameObject> m_levelRewardsObjMap = new Dictionary<int, GameObject>();
    /// <summary>
    /// Time stage boards by stage number, destroyed on arrival like the reward boards and cleared
    /// with the area.
    /// </summary>
    private Dictionary<int, GameObject> m_timeStageObjMap = new Dictionary<int, GameObject>();
    /// <summary>
    /// One friend-head group per stage number, reused by RefreshFriendHeads and cleared on area
    /// change.
    /// </summary>
    private Dictionary<int, Transform> m_SocialHeadsMap = new Dictionary<int, Transform>();
    
    #region Move
    TweenPosition m_camMoveTween;
    /// <summary>
    /// The camera target's allowed local z range, recomputed for each area by ChangeMapArea;
    /// m_targetZ is the z that Update eases the camera toward.
    /// </summary>
    float m_startPos = -150f;
    float m_endPos = 240f;
    float m_targetZ = 61f;
    /// <summary>
    /// The stage the head is heading to; -1 means no destination, which Init and DeActiveMap set
    /// and OnMoveHeadEnd restores.
    /// </summary>
    int m_newStageNumber = 0;
    /// <summary>
    /// Start timestamp of the current head move, taken from Timer.GetSysTimeSinceStartUp; any value
    /// above zero means a move is running, and OnMoveHeadEnd resets it to 0.
    /// </summary>
    float m_newStageMoveStartTime = 0f; //Time.time
    bool m_prepareStageMove = false;
    /// <summary>
    /// Endpoints that Update interpolates the head between; both are cleared in OnMoveHeadEnd's
    /// delayed follow-up.
    /// </summary>
    Transform moveFrom;
    protected Transform moveTo;
    Transform m_bird;
    MoveFlow m_moveToType = MoveFlow.None;
    private TweenAlpha m_mapNearTweener, m_mapFogTweener;
    Animation m_birdAnim;
    /// <summary>
    /// The three head offsets are added to the head, friend-head and help-particle positions so
    /// they sit relative to a stage point; this class never assigns them.
    /// </summary>
    protected float HeadYOffset;
    protected float HeadZOffset;
    protected float HeadXOffset;
    /// <summary>
    /// Template cloned for every reward and time stage board.
    /// </summary>
    GameObject m_levelRewardsObjInstance;
    /// <summary>
    /// The blocker the head stands at or walks to; it is set to null after a MoveToStage or
    /// StartMapFtue arrival, and OnBlockerClicked does nothing while it is null.
    /// </summary>
    protected Transform m_currentBlockerTrans;
    private MapUI m_mapUI;
    /// <summary>
    /// Guards ActiveMap and DeActiveMap so the EasyTouch handlers are subscribed at most once and
    /// are only removed when subscribed.
    /// </summary>
    private bool bActive = false;
    private bool m_waittingFtue = false;
    /// <summary>
    /// A fresh copy is made for each area and parented to the area object, so it is destroyed along
    /// with that area.
    /// </summary>
    protected GameObject m_helpParticle;
    #endregion
    #region Map Area
    #region Area
    /// <summary>
    /// Stage button transforms in 0-based local order, where element i is the child named
    /// Stage(i+1); the array length is the prefab's child count, which can exceed m_curMapSize.
    /// </summary>
    protected Transform[] m_mapStages;
    /// <summary>
    /// Portal references are looked up again under m_map3DObj on every area change.
    /// </summary>
    Transform m_portalToNextArea;
    Transform m_portalToNextAreaEffect;
    Transform m_portalToLastArea;
    protected GameObject m_map3DObj;
    private Transform m_stageBtnsTrans;
    private Transform m_socialHeadsTrans;
    // Social heads
    private Transform m_socialHeadItem;
    #endregion
    #region Camera/Head
    public Camera m_camera3D;
    private Camera m_cameraUI;
    private Transform m_headTrans;
    private MeshAtlas m_headCloud;
    private MeshAtlas m_headPlayer;
    /// <summary>
    /// Parent of the map camera; only its local z is ever changed by this class.
    /// </summary>
    private Transform cameraTarget;
    /// <summary>
    /// Scale curve for stage buttons appearing, built in Init and applied by HideAreaStages.
    /// </summary>
    AnimationCurve m_stageAnim;
    #endregion
    #endregion

    #region Current Map Data
    protected GameObject m_curMapAreaObj = null;
    /// <summary>
    /// Init sets this to -1 so that the first ChangeMapArea call never returns early, even for area
    /// 0.
    /// </summary>
    protected int m_curMapIndex = 0;
    /// <summary>
    /// Number of stages in the current area: the difference of consecutive area end stages, or the
    /// first end stage for area 0.
    /// </summary>
    private int m_curMapSize = 50;
    #endregion

    #region FTUE
    /// <summary>
    /// Set by StartMapFtue and consumed by the next Update that finds no popup window, which then
    /// calls PopMapFtue once.
    /// </summary>
    private bool m_startFtue = false;
    /// <summary>
    /// Ensures the stage display effect fires at most once per head move; it is reset on
    /// MoveToStage and StartMapFtue arrivals.
    /// </summary>
    private bool m_hasplayStageEffect;
    #endregion

    /// <summary>
    /// While non-null, taps and drags are ignored; Update invokes it once the camera is within 3
    /// units of m_targetZ and then clears it.
    /// </summary>
    private Action m_moveToCallback;

    public int CurrentMapIndex
    {
        get { return m_curMapIndex; }
    }

    /// <summary>
    /// Only sets up the singleton, the head download subscription and the MapUI; the scene
    /// references stay null until Init runs, so Update and the refresh methods depend on Init
    /// having been called.
    /// </summary>
    public MapController()
    {
        Instance = this;
        if (CloudLoginManager.Instance != null)
            CloudLoginManager.Instance.OnDownloadHead += Instance_OnDownloadHead;

        m_mapUI = MapUI.Create();
    }

    /// <summary>
    /// Refresh My social head avatar
    /// </summary>
    void Instance_OnDownloadHead()
    {
        // Called each time a head image finishes downloading, so the player's head switches from
        // the sprite to the texture.
        RefreshMySocialHead();
    }

    /// <summary>
    /// Whether the head is moving
    /// </summary>
    /// <returns></returns>
    public bool IsMoving()
    {
        // Depends only on the start timestamp, so a move prepared by UnlockBlocker does not count
        // as moving until SetNewStageMoveStart stamps it.
        return m_newStageMoveStartTime > 0.0f;
    }

    #region Area Tools

    /// <summary>
    /// Get which area the stage is in
    /// </summary>
    /// <param name="stage"></param>
    /// <returns></returns>
    public int GetMapAreaIndex(int stage)
    {
        // Returns the first area whose end stage is at or above the stage; with end stages {50,
        // 110}, stage 50 gives 0 and stage 51 gives 1. A stage past the last end stage leaves
        // index at its initial 0.
        int index = 0;
        for (int i = 0; i < CapsConfig.MapAreaEndStageArray.Length; i++)
        {
            if (stage <= CapsConfig.MapAreaEndStageArray[i])
            {
                index = i;
                break;
            }
        }
        return index;
    }

    #endregion

    #region Show UI Map

    /// <summary>
    /// Show ui map
    /// </summary>
    public void Show()
    {
        // Switches rendering from the game camera to the map camera before the map objects are
        // reactivated.
        if (GlobalVars.cameraMap != null)
            GlobalVars.cameraMap.GetComponent<Camera>().enabled = true;

        GlobalVars.cameraGame.gameObject.SetActive(false);

        if (Instance != null)
        {
            Instance.ActiveMap();
            Instance.ShowMapObj();
        }
        Instance.OpenFog(true);
        // The gift bag pops only when every listed condition holds, and clearing the flag
        // afterwards stops it from popping again until the flag is set elsewhere.
        if (GlobalVars.Ads.HasPopAdsInGameMode && LocalUser.Current.StageAvailableCount > 100 && !LocalUser.Current.GameStatistics.HasPayment && GameEnviroment.Instance.PurchaseRemoveAds > 0.1f)
        {
            UIGift.PopGitBag(12);
            GlobalVars.Ads.HasPopAdsInGameMode = false;
        }
    }
    /// <summary>
    /// Opening always activates both overlays and optionally fades them in; closing with animation
    /// only plays the fades in reverse and leaves the objects active, while closing without
    /// animation hides them at once.
    /// </summary>
    public void OpenFog(bool open, bool playAnim = true)
    {
        if (open)
        {
            m_mapNearTweener.gameObject.SetActive(true);
            m_mapFogTweener.gameObject.SetActive(true);
            if (playAnim)
            {
                m_mapNearTweener.PlayForward();
                m_mapFogTweener.PlayForward();
            }

        }
        else
        {
            if (playAnim)
            {
                m_mapNearTweener.PlayReverse();
                m_mapFogTweener.PlayReverse();
            }
            else
            {
                m_mapNearTweener.gameObject.SetActive(false);
                m_mapFogTweener.gameObject.SetActive(false);
            }
        }
    }
    #endregion

    /// <summary>
    /// Initialize the current map of the first map
    /// </summary>
    public void Init()
    {
        // Without -1, the ChangeMapArea call at the end would return early for area 0 because
        // m_curMapIndex starts at 0.
        m_curMapIndex = -1;

        GameObject go = Resources.Load("StartObjects/Map3D") as GameObject;

        GameObject newObj3D = GameObject.Instantiate(go) as GameObject;
        // Renaming the instance lets the GameObject.Find paths that begin with "Map3D" resolve it.
        newObj3D.name = "Map3D";

        // This must run after the instantiate above, because the camera only exists inside the new
        // Map3D hierarchy.
        GlobalVars.cameraMap = GameObject.Find("Map3D/StageObjs/CameraTarget/Camera3D");

        CameraEffectManager.Singleton.m_map3DCamera = GlobalVars.cameraMap.GetComponent<Camera>();

        var centerAnchor = GameObject.Find("NGUIRootUI/CenterAnchor");

        go = Resources.Load("StartObjects/MapMask") as GameObject;

        GameObject newObj2D = GameObject.Instantiate(go) as GameObject;
        newObj2D.name = "MapMask";
        // The mask is parented under the UI center anchor with identity local position and scale,
        // so it follows the UI root's layout.
        newObj2D.transform.parent = centerAnchor.transform;
        newObj2D.transform.localPosition = new Vector3(0, 0, 0);
        newObj2D.transform.localScale = new Vector3(1, 1, 1);

        #region Camera and Icon, Camera
        m_camera3D = GlobalVars.cameraMap.GetComponent<Camera>();
        m_cameraUI = GlobalVars.cameraGame.GetComponent<Camera>();

        m_map3DObj = GameObject.Find("Map3D");

        // The head, its sprites and the social head template are children of Map3D rather than of
        // an area, so they survive area changes.
        m_headTrans = m_map3DObj.transform.FindComponent<Transform>("HeadObj");
        m_headCloud = m_headTrans.Find("CloudHead").GetComponent<MeshAtlas>();

        if (m_headCloud != null)
        {
            m_headCloud.gameObject.SetActive(false);
        }

        m_headPlayer = m_headTrans.FindChild<MeshAtlas>("CloudHeadPlayer");

        m_socialHeadsTrans = m_map3DObj.transform.FindComponent<Transform>("SocialHeads");
        m_socialHeadItem = m_map3DObj.transform.FindComponent<Transform>("StageObjSocial");

        // Camera
        cameraTarget = GameObject.Find("CameraTarget").gameObject.transform;
        // Camera tween on CameraTarget; BirdFly plays it forward, and ChangeMapArea sets its end z
        // to the area's end position.
        m_camMoveTween = cameraTarget.GetComponent<TweenPosition>();

        // Other icons
        m_levelRewardsObjInstance = m_map3DObj.transform.FindComponent<Transform>("StageReward").gameObject;

        var mapUI = GameObject.Find("NGUIRootUI").transform;
        m_mapNearTweener = mapUI.FindComponent<TweenAlpha>("MapNear");
        // Both overlays are sampled at the tween start, which leaves them at their starting alpha
        // until OpenFog plays them.
        m_mapNearTweener.Sample(0, false);
        m_mapFogTweener = mapUI.FindComponent<TweenAlpha>("MapFog");
        m_mapFogTweener.Sample(0, false);

        GameObject birdObj = GameObject.Find("FlyBird");
        // The bird is optional; BirdFly and BirdFlyFinished use it without null checks, so they
        // rely on it having been found.
        if (birdObj != null)
        {
            m_bird = birdObj.transform;
            m_bird.gameObject.SetActive(false);
            m_birdAnim = m_bird.GetComponent<Animation>();
        }
        #endregion

        m_newStageNumber = -1;

        // Computed from the available stage, so the map opens on the area where the player's next
        // playable stage is.
        int mapAreaIndex = GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
        Keyframe[] stageKeys = new Keyframe[4];
        // The keys rise to 1.12 at 0.45, dip to 0.924 at 0.716 and settle at 1, which makes stage
        // buttons overshoot and then settle as they scale in.
        stageKeys[0] = new Keyframe(0, 0);
        stageKeys[1] = new Keyframe(0.45f, 1.12f);
        stageKeys[2] = new Keyframe(0.716f, 0.924f);
        stageKeys[3] = new Keyframe(1, 1);
        m_stageAnim = new AnimationCurve(stageKeys);
        // Rewards must be loaded before ChangeMapArea, because RefreshStage and RefreshBlocker
        // read m_levelRewardsMap when creating boards.
        LoadLevelReward();

        // Both social head parts start hidden; RefreshMySocialHead and SetMySocialHead show them
        // once a texture is available.
        m_headTrans.FindComponent<Component>("MySocialHead").gameObject.SetActive(false);
        m_headTrans.FindComponent<Component>("SocialHead3d").gameObject.SetActive(false);
        // The subclass hook runs before the first area load, so its setup is in place before the
        // first OnChangeMapArea call.
        OnInit();
        ChangeMapArea(mapAreaIndex);
    }

    public virtual void OnInit()
    {

    }

    /// <summary>
    /// Read levelrewards description from text file
    /// </summary>
    private void LoadLevelReward()
    {
        // Expected format is one reward per line, with fields separated by tabs or spaces: key,
        // sprite name, description key and an optional rewards string. For example "1005 Board
        // Desc" adds key 1005, the reward for the blocker at stage 5.
        string file = ResourceManager.Singleton.LoadTextFile("LevelRewards");
        // With no file content, no rewards are registered and no boards are ever created.
        if (file == string.Empty)
            return;

        using (StringReader reader = new StringReader(file))
        {
            string lineBuffer;
            string[] split;
            int index;
            lineBuffer = reader.ReadLine();
            while (lineBuffer != null)
            {
                // Lines starting with // are comments in the reward file and are skipped.
                if (lineBuffer.StartsWith("//"))
                {
                    lineBuffer = reader.ReadLine();
                    continue;
                }

                if (string.IsNullOrEmpty(lineBuffer))
                {
                    lineBuffer = reader.ReadLine();
                    continue;
                }

                // Empty entries are removed, so runs of separators count as one; a description
                // containing spaces would therefore be split into extra fields.
                split = lineBuffer.Split(new string[] { "\t", " " }, StringSplitOptions.RemoveEmptyEntries);
                if (split.Length > 0)
                {
                    LevelRewards levelReward = new LevelRewards();
                    // A line with fewer than three fields, or a key that is not an integer, throws
                    // here, and a repeated key throws at the Add below.
                    index = Convert.ToInt32(split[0]);
                    levelReward.spriteName = split[1];
                    levelReward.describe = split[2];
                    if (split.Length > 3)
                    {
                        levelReward.rewards = CapsConfig.TranslateStrToRewards(split[3]);
                    }

                    m_levelRewardsMap.Add(index, levelReward);
                }



                lineBuffer = reader.ReadLine();
            }
        }
    }

    public virtual void OnChangeMapArea(int index)
    {

    }
    protected virtual void OnUpdate()
    {

    }

    public virtual void RefreshStageSprites(int stageNum, Transform stageTrans)
    {

    }

    public MoveFlow HeadMoveFlow
    {
        get { return m_moveToType; }
    }

    #region Esay Touch
    /// <summary>
    /// Change Map Area
    /// </summary>
    /// <param name="index"></param>
    /// <param name="bforce">Whether if we use current index max size</param>
    public void ChangeMapArea(int index, bool bforce = false)
    {
        // Passing bforce rebuilds the same area, for example to refresh everything after progress
        // changes.
        if (index == m_curMapIndex && !bforce) return;

        RefreshMySocialHead();

        // A new help particle is cloned for each area and parented to the new area object below,
        // so it goes away when that area is replaced.
        m_helpParticle = UnityEngine.Object.Instantiate(m_map3DObj.transform.FindComponent<Transform>("LevelHelpEffect").gameObject) as GameObject;
        m_helpParticle.SetActive(false);

        // The old area is kept until the new one is built and the camera bounds are set, and is
        // destroyed further down.
        var oldMap = m_curMapAreaObj;
        // Area prefabs are numbered from 1, so index 0 loads Map/MapArea1.
        var curMapObj = Resources.Load("Map/MapArea" + (index + 1));
        m_curMapAreaObj = GameObject.Instantiate(curMapObj) as GameObject;
        m_helpParticle.transform.parent = m_curMapAreaObj.transform;

        m_curMapAreaObj.transform.parent = m_map3DObj.transform;
        m_curMapAreaObj.transform.localPosition = Vector3.zero;

        m_curMapIndex = index;

        m_stageBtnsTrans = m_curMapAreaObj.transform.FindComponent<Transform>("StageButtons");
        m_mapStages = new Transform[m_stageBtnsTrans.childCount];

        if (index > 0)
        {
            // With end stages {50, 110}, area 1 holds 60 stages.
            m_curMapSize = CapsConfig.MapAreaEndStageArray[index] - CapsConfig.MapAreaEndStageArray[index - 1];
        }
        else
        {
            m_curMapSize = CapsConfig.MapAreaEndStageArray[0];
        }

        for (int i = 0; i < m_mapStages.Length; i++)
        {
            // A missing StageN child leaves a null slot in the array.
            m_mapStages[i] = m_stageBtnsTrans.Find("Stage" + (i + 1));
        }

        #region Riddle
        if (GameEnviroment.Instance.EnableRiddleStage && RiddleManager.Singleton != null)
        {
            // Riddle setup receives the new area root before blockers and stages are refreshed.
            RiddleManager.Singleton.InitCurrentMap(m_curMapAreaObj.transform, m_curMapIndex);
        }
        #endregion

        // Blocker 
        if (IsHeadStopInBlocker())
        {
            // Blocker objects are numbered from 1 within each area, so the position of the
            // matching blocker in this area's list plus 1 gives the object name; this only runs
            // when the finished stage is a blocker stage.
            int localBlockIndex = CapsConfig.MapBlockers[m_curMapIndex].FindIndex(p => p.Stage == LocalUser.Current.FinishedStageCount) + 1;
            m_currentBlockerTrans = m_curMapAreaObj.transform.FindComponent<Transform>("Blocker" + localBlockIndex);
        }

        // Portal visibility is set against the current portal references; RefreshMapStages sets it
        // again after the portals are looked up anew.
        RefreshPortals();

        // Fog color for map2 and map3
        if (index == 1)
        {
            // Area 1 uses the configured fog color and every other area uses white; on a new
            // install the alpha is 0, so the fog starts invisible.
            if (GlobalVars.CurAppFlow == AppFlow.NewInstall)
                m_mapFogTweener.GetComponent<UISprite>().color = new UnityEngine.Color(CapsConfig.Map2FogColor[0], CapsConfig.Map2FogColor[1], CapsConfig.Map2FogColor[2], 0);
            else
                m_mapFogTweener.GetComponent<UISprite>().color = new UnityEngine.Color(CapsConfig.Map2FogColor[0], CapsConfig.Map2FogColor[1], CapsConfig.Map2FogColor[2]);
        }
        else
        {
            if (GlobalVars.CurAppFlow == AppFlow.NewInstall)
                m_mapFogTweener.GetComponent<UISprite>().color = new UnityEngine.Color(1, 1, 1, 0);
            else
                m_mapFogTweener.GetComponent<UISprite>().color = new UnityEngine.Color(1, 1, 1);
        }

        #region Checking if cur camera changed
        // Areas without a configured end position fall back to z 240.
        if (m_curMapIndex >= CapsConfig.MapAreaEndPoszArray.Length)
        {
            m_endPos = 240;
        }
        else
        {
            m_endPos = CapsConfig.MapAreaEndPoszArray[m_curMapIndex];
        }

        // The bird camera tween ends at the area's end position before the wide-mode extension
        // below is added.
        m_camMoveTween.to.z = m_endPos;

        if (BaseApplication.BaseSingleton.IsWideMode)
        {
            // Wide screens get a range 4 units lower at the start and 12 units higher at the end;
            // with MapStartPosZ = -150 and end 240, the range becomes -154..252.
            m_startPos = CapsConfig.MapStartPosZ - 4;
            m_endPos = m_endPos + 12;
        }
        else
        {
            m_startPos = CapsConfig.MapStartPosZ;
        }

        // If the camera sits outside the new range, both it and the target are snapped to the
        // nearest bound, so the first frame does not ease in from outside the area.
        if (cameraTarget.localPosition.z < m_startPos)
        {
            m_targetZ = m_startPos;
            cameraTarget.LocalPositionZ(m_startPos);
        }

        if (cameraTarget.localPosition.z > m_endPos)
        {
            m_targetZ = m_endPos;
            cameraTarget.LocalPositionZ(m_endPos);
        }
        #endregion

        // Destroying immediately removes the old area's stage, blocker and portal children before
        // the lookups below, so they cannot match stale objects.
        UnityEngine.Object.DestroyImmediate(oldMap);

        // These dictionaries point at objects that lived under the old area, so they are emptied
        // to let the refreshes below create new ones.
        m_SocialHeadsMap.Clear();
        m_levelRewardsObjMap.Clear();
        m_timeStageObjMap.Clear();

        #region Cache prefabs
        m_portalToNextArea = m_map3DObj.transform.FindComponent<Transform>("PortalToNextArea");
        m_portalToNextAreaEffect = m_map3DObj.transform.FindComponent<Transform>("PortalToNextAreaEffect");
        m_portalToLastArea = m_map3DObj.transform.FindComponent<Transform>("PortalToLastArea");
        #endregion
        // The remaining order matters: stages are refreshed before HideAreaStages overrides their
        // visibility, and blockers are refreshed before the head is placed on one.
        SetStageHelp(true);

        RefreshMapStages();

        HideAreaStages();

        RefreshBlocker();

        RefreshMyHead();

        OnChangeMapArea(index);
    }

    /// <summary>
    /// Try change map area only if the chanllege stage is reach next area
    /// </summary>
    public void TryMoveToArrivedStage()
    {
        // Only moves the camera, and only when the current area holds the available stage; the
        // head itself does not move.
        int mapAreaIndex = GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
        if (mapAreaIndex == m_curMapIndex)
        {
            MoveToStage(LocalUser.Current.StageAvailableCount, null);
        }
    }

    /// <summary>
    /// Refresh blocker
    /// </summary>
    public void RefreshBlocker()
    {
        // Each blocker in the current area falls into one of three cases: ahead of the player,
        // where it is shown, not clickable and gets a reward board; exactly at the available
        // stage, where it is clickable; or behind the player, where it is marked passed.
        foreach (var blockStage in CapsConfig.Blockers)
        {
            // Blockers beyond the configured stage total are ignored.
            if (blockStage.Stage > CapsConfig.TotalStageCount)
                continue;

            Transform blocktrans = null;
            int mapIndex = GetMapAreaIndex(blockStage.Stage);
            if (mapIndex == m_curMapIndex)
            {
                // FindIndex returns -1 for a miss, which would look up Blocker0; for blockers
                // taken from this area's list it gives the 1-based object number.
                int curBlockIndex = CapsConfig.MapBlockers[m_curMapIndex].FindIndex(p => p.Stage == blockStage.Stage) + 1;
                blocktrans = m_curMapAreaObj.transform.FindComponent<Transform>("Blocker" + curBlockIndex);
                if (blockStage.Stage > LocalUser.Current.StageAvailableCount)
                {
                    blocktrans.gameObject.SetActive(true);
                    blocktrans.GetComponent<BoxCollider>().enabled = false;
                    RefreshCurrentBlocker(blocktrans, blockStage.Stage, BlockerState.UnReached);

                    LevelRewards rewards = null;
                    // Blocker rewards are keyed at stage + 1000, so the blocker at stage 20 uses
                    // key 1020.
                    m_levelRewardsMap.TryGetValue(blockStage.Stage + 1000, out rewards);
                    GameObject rewardsObj = null;
                    m_levelRewardsObjMap.TryGetValue(blockStage.Stage + 1000, out rewardsObj);
                    // A board is created only once per blocker, because an existing entry in
                    // m_levelRewardsObjMap skips creation.
                    if (rewards != null && rewardsObj == null && blockStage.Stage > LocalUser.Current.StageAvailableCount)
                    {
                        rewardsObj = m_levelRewardsObjInstance.Instantiate();
                        rewardsObj.gameObject.SetActive(true);
                        rewardsObj.transform.parent = m_curMapAreaObj.transform;
                        rewardsObj.transform.position = blocktrans.transform.position;
                        rewardsObj.name = ("Reward" + (blockStage.Stage + 1000).ToString());
                        m_levelRewardsObjMap.Add(blockStage.Stage + 1000, rewardsObj);

                        MeshAtlas spr = rewardsObj.transform.FindComponent<MeshAtlas>("StageRewardBoard");
                        spr.spriteName = rewards.spriteName;
                    }
                }
                else if (blockStage.Stage == LocalUser.Current.StageAvailableCount)
                { //Current blocker is available to unlock
                    // The collider is enabled only for the reachable blocker, so taps on other
                    // blockers miss them.
                    blocktrans.gameObject.SetActive(true);
                    blocktrans.GetComponent<BoxCollider>().enabled = true;
                    RefreshCurrentBlocker(blocktrans, blockStage.Stage, BlockerState.Available);
                }
                else
                {//Finshed blocker
                    RefreshCurrentBlocker(blocktrans, blockStage.Stage, BlockerState.Passed);
                }
            }
        }
    }

    protected virtual void RefreshCurrentBlocker(Transform blocktrans, int blockStage, BlockerState state)
    {

    }

    /// <summary>
    /// Bird fly to next area
    /// </summary>
    public void BirdFly()
    {
        // Runs only in the first area: it closes popups, flies the bird while the camera tween
        // scrolls, and reveals stages with the scale tweens that HideAreaStages prepared.
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
        if (m_curMapIndex == 0)
        {
            m_moveToType = MoveFlow.FlyBird;
            m_camMoveTween.PlayForward();
            m_bird.gameObject.SetActive(true);
            TweenPosition bt = m_bird.transform.GetComponent<TweenPosition>();
            bt.enabled = true;
            bt.PlayForward();
            m_birdAnim.Rewind();
            m_birdAnim.Play();

            // Clearing first stops finish callbacks from piling up when the bird flies again.
            m_camMoveTween.onFinished.Clear();

            EventDelegate.Set(m_camMoveTween.onFinished, () =>
            {
                // 0.7 s after the camera tween finishes, BirdFlyFinished hides the bird and
                // returns the camera.
                Timer.AddDelayFunc(0.7f, BirdFlyFinished);

            });
            for (int i = 0; i < m_curMapSize; i++)
            {
                // In area 0 this stage number is simply i + 1; stages beyond the total stay
                // hidden.
                if (m_curMapIndex * m_curMapSize + i + 1 > CapsConfig.TotalStageCount)
                {
                    m_mapStages[i].gameObject.SetActive(false);
                }
                else if (i > 0) //Show after current stage
                {
                    m_mapStages[i].gameObject.SetActive(true);
                    TweenScale scale = m_mapStages[i].gameObject.GetComponent<TweenScale>();
                    if (scale != null)
                    {
                        scale.enabled = true;
                        scale.PlayForward();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Bird fly finished
    /// </summary>
    void BirdFlyFinished()
    {
        m_bird.gameObject.SetActive(false);
        // The camera eases back to the first stage of the area.
        CameraMoveTo(m_mapStages[0].transform.localPosition, true);

        // An available count of 2 means only the first stage is done, so the head walks to stage 2
        // after 0.5 s; otherwise the back button is released here.
        if (LocalUser.Current.StageAvailableCount == 2)
        {
            Timer.AddDelayFunc(0.5f, () =>
            {
                HeadMoveToStage(LocalUser.Current.StageAvailableCount);
            });
        }
        else
        {
            GlobalVars.LockBackButton = false;
        }
    }

    /// <summary>
    ///  Hide stages of map
    /// </summary>
    public void HideAreaStages()
    {
        // Applies only to the first area while the area tip is pending and the map story is
        // enabled; otherwise stages keep the visibility RefreshMapStages gave them.
        if (m_curMapIndex != 0 || GlobalVars.NeedPlayArearTip != 1
            || CapsConfig.Instance.OpenMapStory != 1)
            return;

        float delay = 0;
        float disTime = 0.2f;
        //Adjust camera to perfect view
        for (int i = 0; i < m_curMapSize; i++)
        {
            if (GetStageNumFromIndex(i) > CapsConfig.TotalStageCount)
            {
                m_mapStages[i].gameObject.SetActive(false);
                continue;
            }
            else if (i == 0)
            {
                m_mapStages[i].gameObject.SetActive(true);
            }
            else
            {
                // The delay grows with the index, so with 0.08 s per step the button at index 10
                // starts 0.8 s in, and each one grows from 0 to 2.5 × 2.5 over 0.2 s.
                delay = GetStageShowDelay() * i;
                m_mapStages[i].gameObject.SetActive(false);
                // Zero scale keeps the button invisible until BirdFly enables and plays its tween.
                m_mapStages[i].localScale = new Vector3(0, 0, 0);
                TweenScale scale = m_mapStages[i].gameObject.GetComponent<TweenScale>();
                if (scale == null)
                {
                    scale = m_mapStages[i].gameObject.AddComponent<TweenScale>();
                }
                // The tween is left disabled so it only runs when BirdFly enables it.
                scale.enabled = false;
                scale.delay = delay;
                scale.duration = disTime;
                scale.animationCurve = m_stageAnim;
                scale.from = new Vector3(0, 0, 0);
                scale.to = new Vector3(2.5f, 2.5f, 1);
            }
        }
    }

    /// <summary>
    /// Per-stage stagger for the reveal; subclasses can change it.
    /// </summary>
    protected virtual float GetStageShowDelay()
    {
        return 0.08f;
    }

    /// <summary>
    /// Active everything in map
    /// </summary>
    public void ActiveMap()
    {
        // Subscribing twice would make every tap and swipe handler run twice.
        if (bActive)//prevent set repeatedly
            return;

        bActive = true;

        EasyTouch.On_SimpleTap += OnTap;
        EasyTouch.On_Swipe += OnDrag;
        EasyTouch.On_SwipeStart += OnDragStart;

        SetStageHelp(true);
        LoginState.Instance.RefreshColorMask();
        CameraEffectManager.Singleton.EndBlurRapid();
        HudManager.Instance.ShowMapItems();
        #region Before UploadGame Data, refresh game data?

        // After a version upgrade, the head is sent to the next stage: the available count becomes
        // finished + 1 unless the head rests at a blocker, and the move flag is also written to
        // DB.
        if (GlobalVars.VersionUp)
        {
            GlobalVars.VersionUp = false;
            LocalUser.Current.NeedMoveHeadToNextStage = 1;
            if (!IsHeadStopInBlocker())
            {
                LocalUser.Current.StageAvailableCount = LocalUser.Current.FinishedStageCount + 1;
            }
            DB.SetInt("NeedMoveHeadToNextStage", 1);
        }
        #endregion

        // A pending head move is started as soon as the map becomes active.
        if (LocalUser.Current.NeedMoveHeadToNextStage == 1)
        {
            HeadMoveToStage(LocalUser.Current.StageAvailableCount);
        }
    }
    /// <summary>
    /// DeActive Map, dont respond easytouch events
    /// </summary>
    public void DeActiveMap()
    {
        if (!bActive)//prevent repeated calling
            return;
        bActive = false;

        EasyTouch.On_SimpleTap -= OnTap;
        EasyTouch.On_Swipe -= OnDrag;
        EasyTouch.On_SwipeStart -= OnDragStart;

        // Prevent stage typing 
        m_newStageNumber = -1;

        SetStageHelp(false);
    }
    /// <summary>
    /// Only hides or shows the shared Map3D root; subscriptions and state are left unchanged.
    /// </summary>
    public void HideMapObj()
    {
        m_map3DObj.SetActive(false);
    }

    public void ShowMapObj()
    {
        m_map3DObj.SetActive(true);
    }
    /// <summary>
    /// Refresh Map Stage Display and availablity
    /// </summary>
    /// <param name="stageNum"></param>
    public void RefreshStage(int stageNum)
    {
        // While the area tip is pending, every stage after 1 is drawn locked so the story reveal
        // starts from stage 1.
        int currentStage = LocalUser.Current.StageAvailableCount;
        if (GlobalVars.NeedPlayArearTip == 1)
        {
            currentStage = 1;
        }
        // The index is computed from the stage's own area, so a stage outside the current area
        // gives an index outside the array and the method throws.
        int index = GetIndexFromStageNum(stageNum);

        if (index < 0 || index >= m_mapStages.Length)
            throw new Exception("MapController.RefreshStage, stage=" + stageNum + ",index=" + index);

        Transform mapStageObj = m_mapStages[index];

        MeshAtlas starPoint = mapStageObj.transform.FindComponent<MeshAtlas>("Point");
        MeshAtlas starPointEffect = mapStageObj.transform.FindComponent<MeshAtlas>("Star");
        Collider stageCollider = mapStageObj.GetComponent<Collider>();
        var stageNumber3D = mapStageObj.transform.FindComponent<StageNumber3D>("Number");
        GameObject revealObj = null;

        #region Show rewards
        // Time stages always get a board with the time stage sprite; the dictionary keeps the
        // first board stored for each stage.
        if (TimeStageManager.Instance.IsTimeStage(stageNum))
        {
            revealObj = m_levelRewardsObjInstance.Instantiate();
            revealObj.gameObject.SetActive(true);
            revealObj.transform.parent = m_curMapAreaObj.transform;
            revealObj.transform.position = mapStageObj.transform.position;
            revealObj.name = ("Reward" + stageNum.ToString());
            if (!m_timeStageObjMap.ContainsKey(stageNum))
            {
                m_timeStageObjMap.Add(stageNum, revealObj);
            }
            MeshAtlas spr = revealObj.transform.FindComponent<MeshAtlas>("StageRewardBoard");
            spr.spriteName = "RewardTimeStage";
        }
        else
        {
            LevelRewards rewards = null;
            m_levelRewardsMap.TryGetValue(stageNum, out rewards);
            m_levelRewardsObjMap.TryGetValue(stageNum, out revealObj);
            // Reward boards appear only for stages still ahead of the player, and only once per
            // stage.
            if (rewards != null && revealObj == null && stageNum > LocalUser.Current.StageAvailableCount)
            {
                revealObj = m_levelRewardsObjInstance.Instantiate();
                revealObj.gameObject.SetActive(true);
                revealObj.transform.parent = m_curMapAreaObj.transform;
                revealObj.transform.position = mapStageObj.transform.position;
                revealObj.name = ("Reward" + stageNum.ToString());
                if (!m_levelRewardsObjMap.ContainsKey(stageNum))
                {
                    m_levelRewardsObjMap.Add(stageNum, revealObj);
                }
                MeshAtlas spr = revealObj.transform.FindComponent<MeshAtlas>("StageRewardBoard");
                spr.spriteName = rewards.spriteName;
            }
        }
        #endregion

        starPoint.gameObject.SetActive(true);

        // Developer mode treats every stage as unlocked. Locked stages lose their number, show the
        // not-open sprite and disable their collider, so OnTap's raycast cannot select them.
        if (!GlobalVars.DeveloperMode && stageNum > currentStage)
        {//if not unlock
            if (starPointEffect != null)
                starPointEffect.gameObject.SetActive(false);
            stageNumber3D.gameObject.SetActive(false);
            starPoint.spriteName = "MapPoint_NotOpen";
            stageCollider.enabled = false;
        }
        else
        {
            if (revealObj != null)
            {
                // Once a stage is reachable its reward board is hidden.
                revealObj.gameObject.SetActive(false);
            }
            stageNumber3D.gameObject.SetActive(true);
            stageNumber3D.SetStageNumber(stageNum);

            // Subclass hook for unlocked stages, for example to draw stars; it runs after the
            // number is set.
            RefreshStageSprites(stageNum, mapStageObj);

            stageCollider.enabled = true;
        }

        // Friend heads are refreshed for every stage, locked or not.
        RefreshFriendHeads(stageNum);
    }

    public void RefreshPortals()
    {
        // 开启下前往下一区域的传送阵
        if (LocalUser.Current.StageAvailableCount > CapsConfig.MapAreaEndStageArray[m_curMapIndex] || GlobalVars.DeveloperMode)
        {
            // The portal to the next area turns on once the available stage is past this area's
            // last stage; with an end stage of 50, an available count of 51 shows it.
            if (m_portalToNextArea != null)
            {
                m_portalToNextArea.gameObject.SetActive(true);
            }

            if (m_portalToNextAreaEffect != null)
            {
                m_portalToNextAreaEffect.gameObject.SetActive(true);
            }
        }
        else
        {
            // 关闭前往下一区域的传送阵
            if (m_portalToNextArea != null)
            {
                m_portalToNextArea.gameObject.SetActive(false);
            }
            if (m_portalToNextAreaEffect != null)
            {
                m_portalToNextAreaEffect.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Portal to next area
    /// </summary>
    public void OnPortalToNextArea()
    {
        // Captured before the loading callback runs, because OnMoveHeadEnd resets m_moveToType to
        // None before this continuation executes.
        bool reached = m_moveToType == MoveFlow.MoveToPortal; // the head moved here: the area is reached for the first time
        if (reached)
        {
            CloudStore.Instance.SyncFriendsDatas();
        }
        AudioController.Play("Button");

        // The loading screen covers the area swap; the camera snaps to the new area's first stage,
        // and 0.5 s later the loading screen is hidden and the FTUE and story start.
        UILoading.ShowLoading(() =>
        {
            ChangeMapArea(m_curMapIndex + 1);

            CameraMoveTo(m_mapStages[0].localPosition, false);
            Timer.AddDelayFunc(0.5f, () =>
            {
                UILoading.HideLoading(() =>
                {
                    StartMapFtue();
                    // The tip flag is raised only on a first arrival, which makes the next
                    // HideAreaStages and RefreshStage treat the area as newly opened.
                    if (reached) GlobalVars.NeedPlayArearTip = 1;
                    m_mapUI.ShowMapStory();

                });
            });
        });
    }
    /// <summary>
    /// To to last map
    /// </summary>
    public void OnPortalToLastArea()
    {
        AudioController.Play("Button");

        UILoading.ShowLoading(() =>
        {
            ChangeMapArea(m_curMapIndex - 1);

            // After going back an area, the camera snaps to that area's portal to the next area,
            // which is where the player came from.
            CameraMoveTo(m_portalToNextArea.localPosition, false);
            Timer.AddDelayFunc(0.5f, () =>
            {
                UILoading.HideLoading();
            });
        });
    }

    /// <summary>
    /// Tap on event on map
    /// </summary>
    /// <param name="objName"></param>
    /// <param name="obj"></param>
    public virtual void TapOnMap(string objName, GameObject obj)
    {

    }

    /// <summary>
    /// Tap Event
    /// </summary>
    /// <param name="gesture"></param>
    public void OnTap(Gesture gesture)
    {
        // Taps are ignored while a camera move with a callback is pending, while the screen is
        // blurred, and while any head move runs.
        if (m_moveToCallback != null)
        {
            return;
        }

        if (CameraEffectManager.Singleton.Blured
            || m_moveToType != MoveFlow.None)
            return;

        Ray ray = m_camera3D.ScreenPointToRay(gesture.position);
        RaycastHit hit;
        // Only the first collider hit counts, and the hit object's name selects the action.
        if (Physics.Raycast(ray, out hit, float.MaxValue))
        {
            string name = hit.collider.gameObject.name;
            if (name.Equals("StageRewardBoard"))
            {
                // Reward boards live under objects named Reward plus their key, so "Reward1020"
                // gives 1020, which OnClickReward treats as a blocker reward.
                if (hit.collider.gameObject.transform.parent.name.Length >= 6)
                {
                    string n3 = hit.collider.gameObject.transform.parent.name.Substring(6);
                    OnClickReward(Convert.ToInt32(n3));
                }
            }
            else if (name.Length >= 5 && name.Substring(0, 5).Equals("Stage"))
            {
                string n = hit.collider.gameObject.name.Substring(5);
                OnStageClicked(GetStageNumFromIndex(Convert.ToInt32(n) - 1));
                return;
            }

            #region Riddle
            // Riddle objects are named Riddle plus a 1-based position among this area's riddle
            // entries; a reward board tap also reaches this check and the ones below.
            if (GameEnviroment.Instance.EnableRiddleStage
                && name.Length >= 6 && name.Substring(0, 6).Equals("Riddle"))
            {
                var n = name.Substring(6);
                var level = Convert.ToInt32(n);
                var data = RiddleManager.m_datas.Where(p => p.mapIndex == m_curMapIndex).ToList();
                OnRiddleClicked(data[level - 1].level);
            }
            #endregion

            // The name must be longer than seven characters, so a bare "Blocker" does not count;
            // the action always targets m_currentBlockerTrans, not the blocker that was hit.
            if (hit.collider.gameObject.name.Length > 7 && hit.collider.gameObject.name.Substring(0, 7).Equals("Blocker"))
            { //Blocker clicked
                OnBlockerClicked();
                return;
            }

            if (hit.collider.gameObject.name.Equals("PortalToNextArea"))
            {
                OnPortalToNextArea();
                return;
            }
            if (hit.collider.gameObject.name.Equals("PortalToLastArea"))
            {
                OnPortalToLastArea();
                return;
            }

            if (hit.collider.gameObject.name == "SocialHead0")
            {
                // Tapping the first head of a group replays the position tweens of the other eight
                // visible heads, spreading the group out.
                for (int i = 1; i < 9; i++)
                {
                    var s = hit.collider.gameObject.transform.parent.FindComponent<TweenPosition>("SocialHead" + i);
                    if (s.gameObject.activeSelf)
                    {
                        s.ResetToBeginning();
                        s.PlayForward();
                    }
                }
            }

            // Every social head, including SocialHead0, shows a notice with the friend's name,
            // stage and stars, using TotalStars when it is positive and the sum of per-stage stars
            // otherwise.
            if (hit.collider.gameObject.name.Contains("SocialHead"))
            {
                var cloudData = TransformDataManager.Instance.GetTransData<CloudFriendData>(hit.collider.gameObject.transform);
                if (cloudData == null)
                {
                    return;
                }
                InGameNoticeManager.Instance.AddNotice(string.Format(Localization.Get("NoticeFriendInMap"), cloudData.DisplayName,
                    cloudData.AvailabeStage, cloudData.TotalStars > 0 ? cloudData.TotalStars : cloudData.Stars.Sum()), 3);
            }

            // The subclass hook sees every hit that did not return above.
            TapOnMap(hit.collider.gameObject.name, hit.collider.gameObject);
        }

    }

    /// <summary>
    /// Whether the current stage is the first stage of map
    /// </summary>
    /// <returns></returns>
    public bool IsAreaFirstStage()
    {
        // True for the first stage of an area when the map story is enabled. In area 0 that is an
        // available count of 2; in later areas it is any count one past an area end stage, so with
        // end stages {50, 110} a count of 51 returns true.
        if (LocalUser.Current.StageAvailableCount > 1 && CapsConfig.Instance.OpenMapStory == 1)
        {
            if (m_curMapIndex == 0)
            {
                if (LocalUser.Current.StageAvailableCount == 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                if (Array.IndexOf(CapsConfig.MapAreaEndStageArray, LocalUser.Current.StageAvailableCount - 1) > -1)
                { // init new area
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Stage num from map gameObject index
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public int GetStageNumFromIndex(int index)
    {
        // The conversion always uses the current area; with end stage 50 and area 1 shown, index 0
        // gives stage 51.
        if (m_curMapIndex > 0)
        {
            return CapsConfig.MapAreaEndStageArray[m_curMapIndex - 1] + index + 1;
        }
        else
        {
            return index + 1;
        }
    }
    /// <summary>
    /// Map gameobject index from stage number
    /// </summary>
    /// <param name="num"></param>
    /// <returns></returns>
    public int GetIndexFromStageNum(int num)
    {
        // The inverse of GetStageNumFromIndex, but it uses the stage's own area, so the result
        // indexes m_mapStages only when that area is loaded; stage 51 gives 0.
        int mapAreaIndex = GetMapAreaIndex(num);
        if (mapAreaIndex > 0)
        {
            return num - CapsConfig.MapAreaEndStageArray[mapAreaIndex - 1] - 1;
        }
        else
        {
            return num - 1;
        }
    }

    /// <summary>
    /// Head Moves to stage finished
    /// </summary>
    /// <param name="stageNum">Dest Stage Number</param>
    public void OnMoveHeadEnd(int stageNum)
    {
        // Blocker arrivals look up their board and time stage entries under stage + 1000.
        int moveToStageNum = stageNum;
        if (m_moveToType == MoveFlow.MoveToBlocker)
        {
            moveToStageNum += 1000;
        }
        GameObject obj = null;
        if (m_levelRewardsObjMap.TryGetValue(moveToStageNum, out obj))
        {
            UnityEngine.Object.DestroyImmediate(obj);
            m_levelRewardsObjMap.Remove(moveToStageNum);
        }
        if (m_timeStageObjMap.TryGetValue(moveToStageNum, out obj))
        {
            UnityEngine.Object.DestroyImmediate(obj);
            m_timeStageObjMap.Remove(moveToStageNum);
        }

        // The head snaps exactly onto the destination plus offsets, so any leftover interpolation
        // error is removed.
        if (moveTo != null)
        {
            m_headTrans.position = moveTo.position;
        }
        else
        {
            Debug.LogError("moveTo is null");
        }
        m_headTrans.localPosition = new Vector3(m_headTrans.localPosition.x + HeadXOffset, m_headTrans.localPosition.y + HeadYOffset, m_headTrans.localPosition.z + HeadZOffset);

        // The pending move flag is cleared in memory, in the cloud user record and in DB, and is
        // uploaded when logged in, so the move is not replayed on the next launch.
        LocalUser.Current.NeedMoveHeadToNextStage = 0;
        CloudLoginManager.Instance.CurrentUser["NeedMoveHeadToNextStage"] = 0;
        DB.SetInt("NeedMoveHeadToNextStage", 0);
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
        {
            CloudLoginManager.Instance.UploadUserData();
        }

        // The destination is copied before the field is reset to -1; the FTUE checks and the
        // delayed follow-up below use the copy.
        int _newStageNumber = m_newStageNumber;

        m_newStageNumber = -1;

        // Zeroing the start time ends the move, so Update stops calling this method.
        m_newStageMoveStartTime = 0f;

        float delay = 0.3f;
        if (m_moveToType == MoveFlow.MoveToStage || m_moveToType == MoveFlow.StartMapFtue)
        {
            m_currentBlockerTrans = null;
            delay = 0.5f;
            m_hasplayStageEffect = false;
        }

        // As written, the delay ends up 0.3 s for blocker arrivals and 1.0 s for every other
        // arrival.
        if (m_moveToType != MoveFlow.MoveToBlocker)
        {
            delay = 1.0f;
        }

        #region rate
        // When the rating popup is shown, the move type becomes None, so the delayed follow-up
        // only performs its cleanup.
        if (m_mapUI.CheckRatePop(_newStageNumber)) 
        {
            m_moveToType = MoveFlow.None;
        }
        #endregion

        TimeStageManager.Instance.Finished(_newStageNumber);

        #region open mission ftue

        // Each of the three FTUE checks below is tied to one stage. When its data file loads, it
        // shows the tutorial, unlocks input, sets the move type to None and returns, which skips
        // the delayed follow-up and leaves moveFrom and moveTo set.
        if (_newStageNumber == CapsConfig.Instance.OpenMissionStageNum)
        {
            var ftueNumWindow = UIWindowManager.Singleton.GetUIWindow<UIFTUE>();
            if (ftueNumWindow != null && ftueNumWindow.CurWindowCamera != UIWindow.WindowCamera.UICamera)
            {
                UIWindowManager.Singleton.MoveWindowToCamera(ftueNumWindow, UIWindow.WindowCamera.UICamera);
            }

            if (ftueNumWindow.LoadFtueDataFile("FTUEMission"))
            {
                GlobalVars.InMapFTUE = true;
                m_waittingFtue = !UIWindowManager.Singleton.GetUIWindow<UIFTUE>().ShowFTUE();
                UIWindowManager.Singleton.GetUIWindow<UIFTUE>().HideSkipBtn();

                GlobalVars.LockBackButton = false;
                m_moveToType = MoveFlow.None;
                HudManager.Instance.OpenCollider();

                return;
            }
        }

        #endregion

        #region open daily reward ftue

        if (_newStageNumber == CapsConfig.Instance.OpenDailyRewardsStageNum)
        {
            // The queued map windows are discarded so they do not appear over the daily reward
            // tutorial.
            GlobalVars.InMapNeedPopWindowQueue.Clear();
            var ftueWindow = UIWindowManager.Singleton.GetUIWindow<UIFTUE>();
            if (ftueWindow != null && ftueWindow.CurWindowCamera != UIWindow.WindowCamera.UICamera)
            {
                UIWindowManager.Singleton.MoveWindowToCamera(ftueWindow, UIWindow.WindowCamera.UICamera);
            }

            if (ftueWindow.LoadFtueDataFile("FTUEDailyReward"))
            {
                GlobalVars.InMapFTUE = true;
                m_waittingFtue = !UIWindowManager.Singleton.GetUIWindow<UIFTUE>().ShowFTUE();
                UIWindowManager.Singleton.GetUIWindow<UIFTUE>().HideSkipBtn();

                GlobalVars.LockBackButton = false;
                m_moveToType = MoveFlow.None;
                HudManager.Instance.OpenCollider();

                return;
            }
        }

        #endregion

        #region open riddle ftue
        if (_newStageNumber == RiddleManager.Singleton.GetOpenStage(1)+1)
        {
            var ftueRiddleWindow = UIWindowManager.Singleton.GetUIWindow<UIFTUE>();
            if (ftueRiddleWindow != null && ftueRiddleWindow.CurWindowCamera != UIWindow.WindowCamera.UICamera)
            {
                UIWindowManager.Singleton.MoveWindowToCamera(ftueRiddleWindow, UIWindow.WindowCamera.UICamera);
            }

            if(UIWindowManager.Singleton.GetUIWindow<UIFTUE>().LoadFtueDataFile("FTUERiddle"))
            {
                GlobalVars.InMapFTUE = true;
                m_waittingFtue = !UIWindowManager.Singleton.GetUIWindow<UIFTUE>().ShowFTUE();
                UIWindowManager.Singleton.GetUIWindow<UIFTUE>().HideSkipBtn();
                GlobalVars.LockBackButton = false;
                m_moveToType = MoveFlow.None;
                HudManager.Instance.OpenCollider();

                return;
            }
        }
        #endregion

        #region ClickNext

        // For stages 1–3 the click-next tutorial is shown without returning, so the delayed
        // follow-up still runs.
        if (_newStageNumber <= 3)
        {
            var _ftueWindow = UIWindowManager.Singleton.GetUIWindow<UIFTUE>();
            if (_ftueWindow != null && _ftueWindow.CurWindowCamera != UIWindow.WindowCamera.UICamera)
            {
                UIWindowManager.Singleton.MoveWindowToCamera(_ftueWindow, UIWindow.WindowCamera.UICamera);
            }

            if (_ftueWindow.LoadFtueDataFile("FTUEClickNext"))
            {
                GlobalVars.InMapFTUE = true;
                m_waittingFtue = !UIWindowManager.Singleton.GetUIWindow<UIFTUE>().ShowFTUE();
                UIWindowManager.Singleton.GetUIWindow<UIFTUE>().HideSkipBtn();
                UIWindowManager.Singleton.GetUIWindow<UIFTUE>().HideSkipBtn();

                GlobalVars.LockBackButton = false;
                HudManager.Instance.OpenCollider();
            }
        }

        #endregion

        Timer.AddDelayFunc(delay, () =>
        {
            #region MapMovementFlow
            // A normal stage arrival starts any time stage, then tries the reward, challenge and
            // rating popups in order; only when none of them appears does it open the stage info
            // for the new stage.
            if (m_moveToType == MoveFlow.MoveToStage)
            { // Just enter stage, check rewards

                LevelRewards rewards = null;
                m_levelRewardsMap.TryGetValue(moveToStageNum, out rewards);

                TimeStageManager.Instance.StartTimeStage();

                if (!m_mapUI.CheckMapRewardPop(rewards)&& !m_mapUI.CheckChallengeNoticePop()&& !m_mapUI.PopRate())
                {
                    OnStageClicked(_newStageNumber);
                }
            }
            else if (m_moveToType == MoveFlow.MoveToBlocker)
            {
                OnBlockerClicked();
            }
            else if (m_moveToType == MoveFlow.MoveToPortal)
            {
                //Open next map area , only if there is not window open
                //Let the UI windows close by camera 
                if (GlobalVars.InMapNeedPopWindowQueue.Count == 0)
                {
                    // The portal follow-up opens the next area only when no map window is queued.
                    OnPortalToNextArea();
                }
            }
            else if (m_moveToType == MoveFlow.StartMapFtue)
            {
                StartMapFtue();
            }
            moveFrom = null;
            moveTo = null;

            // The help particle is shown again at the new available stage unless it is already
            // active.
            if (!m_helpParticle.gameObject.activeSelf)
            {
                SetStageHelp(true);
            }

            // Setting None here makes the head idle again, so taps, drags and Update's popup
            // checks resume.
            m_moveToType = MoveFlow.None;
            #endregion
            GlobalVars.LockBackButton = false;
            HudManager.Instance.OpenCollider();
        });
    }

    public virtual void OpenBlock()
    {

    }
    /// <summary>
    /// Refresh my social head
    /// </summary>
    public void RefreshMySocialHead()
    {
        // Without a downloaded head image, the player's head uses the sprite Head plus the local
        // head number; with one, SetMySocialHead applies the texture and the sprite is hidden.
        if (CloudLoginManager.Instance == null)
            return;

        if (CloudLoginManager.Instance.MyHeadImg == null)
        {
            m_headPlayer.gameObject.SetActive(true);
            m_headPlayer.spriteName = "Head" + LocalUser.Current.LocalHead;
        }
        else
        {
            SetMySocialHead(CloudLoginManager.Instance.MyHeadImg);
            m_headPlayer.gameObject.SetActive(false);
        }
    }

    public void Update()
    {
        // Update returns early while loading, while a popup window is shown, or while an FTUE or
        // challenge list window is visible, so neither the camera nor the head advances then.
        if (GlobalVars.IsLoading)
            return;

        #region UI Related
        if (LoginState.Instance == null)
        {
            Debug.LogError("LoginState.Instance == null");
            return;
        }
        if (LoginState.Instance.GetPopUpWindow() != null)
            return;

        // The FTUE requested by StartMapFtue is popped here, on the first frame with no popup
        // window.
        if (m_startFtue)
        {
            m_startFtue = false;
            PopMapFtue();
        }

        if (UIWindowManager.Singleton.IsVisible("UIFTUE"))
            return;

        if (UIWindowManager.Singleton.IsVisible("UIChallengeList"))
            return;

        if (m_moveToType == MoveFlow.FlyBird)
        {
            GlobalVars.LockBackButton = true;
        }
        else
        {
            // Each frame covers deltaTime × 5 of the remaining distance; at 60 fps that is about
            // 8% of the gap per frame.
            cameraTarget.LocalPositionZ(Mathf.Lerp(cameraTarget.localPosition.z, m_targetZ, Time.deltaTime * 5f));

            // The distance is truncated to an int, so any gap under 3 units counts as arrived and
            // fires the pending callback once.
            int dis = (int)Mathf.Abs(cameraTarget.localPosition.z - m_targetZ);
            if (m_moveToCallback != null && dis < 3)
            {
                m_moveToCallback();
                m_moveToCallback = null;
            }
        }

        if (UIWindowManager.Singleton.IsVisible("UIFTUENew"))
            return;
        // A blocker animation running in the map UI pauses both the head move and the idle checks.
        if (m_mapUI.UpdateBlocker())
        {
            return;
        }
        #endregion

        if (m_newStageMoveStartTime > 0.0f)
        {
            SetStageHelp(false);
            float deltaTime = Timer.GetSysTimeSinceStartUp() - m_newStageMoveStartTime;

            GlobalVars.LockBackButton = true;
            if (HudManager.Instance != null)
            {
                HudManager.Instance.HideCollider();
            }

            // The stage display effect fires once at 70% of the move, and only for stage or FTUE
            // moves.
            if (!m_hasplayStageEffect && deltaTime > HeadMoveTime * 0.7f)
            {
                if (m_moveToType == MoveFlow.MoveToStage || m_moveToType == MoveFlow.StartMapFtue)
                    PlayStageDisplayEffect(m_newStageNumber);
            }

            if (deltaTime > HeadMoveTime)
            {
                OnMoveHeadEnd(m_newStageNumber);
            }
            else
            {
                // The head goes linearly from the source to the destination, both shifted by the
                // offsets; halfway through a 1 s move it sits at the midpoint.
                if (moveTo == null)
                {
                    throw new Exception("moveTo is Null,stage=" + GlobalVars.CurStageNum);
                }
                Vector3 destPos = new Vector3(moveTo.position.x + HeadXOffset, moveTo.position.y + HeadYOffset, moveTo.position.z + HeadZOffset);
                Vector3 newPos = moveFrom.position;
                newPos.x += HeadXOffset;
                newPos.y += HeadYOffset;
                newPos.z += HeadZOffset;
                m_headTrans.position = Vector3.Lerp(newPos, destPos, deltaTime / HeadMoveTime);
            }
        }
        else
        {
            // Queued popups are checked only while no head move runs.
            m_mapUI.CheckPopUpWindow(m_moveToType);
            OnUpdate();
        }

    }
    /// <summary>
    /// Start map ftue
    /// </summary>
    public void StartMapFtue()
    {
        // The map FTUE is loaded only when FTUEs are enabled; the flag makes the next Update pop
        // it.
        if (FtueManager.Instance == null)
            return;
        if (GlobalVars.UseFTUE)
        {
            FtueManager.Instance.LoadStageFtue(FtueType.Map);
        }
        if (FtueManager.Instance != null && FtueManager.Instance.HasFtue())
        {
            m_startFtue = true;
        }
        else
        {
            m_startFtue = false;
        }
    }
    /// <summary>
    /// Pop map ftue current ftue
    /// </summary>
    private void PopMapFtue()
    {
        if (FtueManager.Instance.CurrentFtue == null)
            return;

        // Only FTUEs whose trigger has been reached are shown, and when the last one asks for it,
        // finishing the sequence opens the player's available stage through ClickStage.
        var ftues = FtueManager.Instance.CurrentFtue.GetArrivedFtue();
        if (ftues != null && ftues.Count > 0)
        {
            var ftueWindow = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
            if (ftueWindow == null)
            {
                ftueWindow = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
            }
            FtueManager.Instance.ChangeUIParent(true);
            ftueWindow.LoadFtueData(ftues);
            //Logical of back to current map player is on, after last ftue is finished
            if (ftues[ftues.Count - 1].camMoveBackOpenStage)
            {
                ftueWindow.ShowFTUE(() =>
                    {
                        ClickStage(LocalUser.Current.StageAvailableCount);
                    });
            }
            else
            {
                ftueWindow.ShowFTUE();
               
            }
            HudManager.Instance.ShowMapItems();
        }
    }
    /// <summary>
    /// Shows the stage effect.
    /// </summary>
    /// <param name="stage">Stage.</param>
    protected virtual void PlayStageDisplayEffect(int stage)
    {
        // Update reads this flag so the effect starts only once per move.
        m_hasplayStageEffect = true;
    }



    /// <summary>
    /// Moves to stage.
    /// </summary>
    /// <param name="stageNum">Stage number.</param>
    /// <param name="callback">Callback.</param>
    public void MoveToStage(int stageNum, Action callback = null)
    {
        // This moves the camera, not the head, and the index comes from the stage's own area, so
        // it stays valid after the area is switched.
        int stageIndex = GetIndexFromStageNum(stageNum);
        m_moveToCallback = callback;
        int destMapArea = GetMapAreaIndex(stageNum);
        if (destMapArea != m_curMapIndex)
        {
            // For another area, the loading screen covers the area swap, the camera eases to the
            // stage without the offset, and the loading screen is hidden after 0.5 s.
            UILoading.ShowLoading(() =>
            {
                ChangeMapArea(destMapArea);
                Vector3 destPos = m_mapStages[stageIndex].localPosition;
                CameraMoveTo(destPos, true);
                //Here also need cover camera, and need call delay to make it right ,because lag etc..
                Timer.AddDelayFunc(0.5f, () =>
                {
                    UILoading.HideLoading();
                });
            });

        }
        else
        {
            // The stored callback fires from Update once the camera nears the target; until then
            // taps and drags are ignored.
            Vector3 destPos = m_mapStages[stageIndex].localPosition;
            //移动视点调整到地图中间，使得stage按钮显示块不在面板边缘
            CameraMoveTo(destPos + MAP_CAMERA_OFFSET, true);
        }
    }

    public void UnlockBlocker()
    {
        // Unlocking raises and stores the available count, then prepares a head move from the
        // blocker. The move has no start time, so SetNewStageMoveStart must be called before
        // Update animates it.
        LocalUser.Current.StageAvailableCount += 1;
        DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
        if (GlobalVars.TDAccount != null)
        {
            GlobalVars.TDAccount.SetLevel(LocalUser.Current.StageAvailableCount);
        }
        m_newStageNumber = LocalUser.Current.StageAvailableCount;

        m_mapUI.SetBlockerHidePointStart();

        // If the blocker is the area's last stage, the head goes to the portal; with end stage 50,
        // a blocker at 50 makes the new stage 51 and the portal is chosen.
        if ((m_newStageNumber - 1) != CapsConfig.MapAreaEndStageArray[m_curMapIndex])
        {
            moveFrom = m_currentBlockerTrans;
            moveTo = m_mapStages[GetIndexFromStageNum(m_newStageNumber)];
            m_moveToType = MoveFlow.MoveToStage;
           
        }
        else
        {
            moveFrom = m_currentBlockerTrans;
            moveTo = m_portalToNextArea.transform;
            m_moveToType = MoveFlow.MoveToPortal;

        }
    }

    /// <summary>
    /// Starts a head move toward stageNum at once by stamping the start time; the branches below
    /// choose the endpoints and the move type.
    /// </summary>
    public void HeadMoveToStage(int stageNum)
    {
        if (stageNum == -1)
            Debug.LogError("HeadMoveToStage: Stage num = -1");

        // The help particle is hidden during the move; SetStageHelp shows it again after arrival.
        m_helpParticle.SetActive(false);

        m_newStageNumber = stageNum;

        m_newStageMoveStartTime = Timer.GetSysTimeSinceStartUp();

        // At a blocker, the head walks from the blocker's stage point to the blocker object, and
        // RefreshBlocker runs first so the blocker is shown as available.
        if (IsHeadStopInBlocker())
        {
            int localBlockIndex = CapsConfig.MapBlockers[m_curMapIndex].FindIndex(p => p.Stage == LocalUser.Current.FinishedStageCount) + 1;
            m_currentBlockerTrans = m_curMapAreaObj.transform.FindComponent<Transform>("Blocker" + localBlockIndex);
            RefreshBlocker();
            moveFrom = m_mapStages[GetIndexFromStageNum(m_newStageNumber)];

            moveTo = m_currentBlockerTrans;
            m_moveToType = MoveFlow.MoveToBlocker;
        }
        else if ((m_newStageNumber - 1) == CapsConfig.MapAreaEndStageArray[m_curMapIndex])
        {
            // The head goes from the area's last stage to the portal when the destination is the
            // first stage past the area; with end stage 50, a destination of 51 starts at stage
            // 50.
            moveFrom = m_mapStages[GetIndexFromStageNum(m_newStageNumber - 1)];
            moveTo = m_portalToNextArea.transform;
            m_moveToType = MoveFlow.MoveToPortal;
        }
        else
        {
            //Move to next map arear , from the old map area portal
            if (m_curMapIndex > 0 && m_newStageNumber - CapsConfig.MapAreaEndStageArray[m_curMapIndex - 1] == 1)
            {
                // The first stage of a later area starts at the portal back to the previous area;
                // every other stage starts at the previous stage.
                moveFrom = m_portalToLastArea.transform;
                moveTo = m_mapStages[GetIndexFromStageNum(m_newStageNumber)];
            }
            else
            {
                moveFrom = m_mapStages[GetIndexFromStageNum(m_newStageNumber - 1)];
                moveTo = m_mapStages[GetIndexFromStageNum(m_newStageNumber)];
            }

            //Map Event
            if (FtueManager.Instance != null && FtueManager.Instance.CurrentFtue != null
                && FtueManager.Instance.CurrentFtue.GetArrivedFtue().Count > 0)
            {
                // Waiting FTUEs make the arrival run StartMapFtue instead of the normal stage
                // follow-up.
                m_moveToType = MoveFlow.StartMapFtue;
            }
            else
            {
                m_moveToType = MoveFlow.MoveToStage;
            }

            Instance.ShowStageEffect(LocalUser.Current.StageAvailableCount);
        }
        // The friends nomination refresh runs for every move type.
        CloudLoginManager.Instance.RefreshFriendsNomination();
    }


    public virtual void OnHeadMoveToStage()
    {

    }
    public void RefreshMapStages()
    {
        RefreshPortals();

        // Only the first m_curMapSize buttons are stage slots; any extra children in the prefab
        // are hidden.
        for (int i = 0; i < m_mapStages.Length; i++)
        {
            if (i < m_curMapSize)
            {
                m_mapStages[i].gameObject.SetActive(true);
                RefreshStage(GetStageNumFromIndex(i));
            }
            else
            {
                m_mapStages[i].gameObject.SetActive(false);
            }
        }

        if (GameEnviroment.Instance.EnableRiddleStage && RiddleManager.Singleton != null)
            RiddleManager.Singleton.RefreshStages();
    }
    /// <summary>
    /// Refresh head
    /// </summary>
    public void RefreshMyHead()
    {
        // The head is hidden in areas other than the one holding the available stage.
        int mapAreaIndex = GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
        if (m_curMapIndex != mapAreaIndex)
        {
            m_headTrans.gameObject.SetActive(false);
            return;
        }
        else
        {
            m_headTrans.gameObject.SetActive(true);
        }
        // With a move pending, the camera snaps to the previous stage and the head then walks to
        // the available stage; otherwise the head is placed directly and the camera snaps to it.
        if (LocalUser.Current.NeedMoveHeadToNextStage == 1 )
        {
            int localIndex = GetIndexFromStageNum(LocalUser.Current.StageAvailableCount - 1);
            CameraMoveTo(m_mapStages[localIndex].transform.localPosition, false);
            HeadMoveToStage(LocalUser.Current.StageAvailableCount);
        }
        else
        {
            if (IsHeadStopInBlocker())
            {
                m_headTrans.position = m_currentBlockerTrans.position;
                m_headTrans.localPosition = new Vector3(m_headTrans.localPosition.x + HeadXOffset, m_headTrans.localPosition.y + HeadYOffset, m_headTrans.localPosition.z + HeadZOffset);
            }
            else
            {
                int localIndex = GetIndexFromStageNum(LocalUser.Current.StageAvailableCount);

                m_headTrans.position = m_mapStages[localIndex].position;
                m_headTrans.localPosition = new Vector3(m_headTrans.localPosition.x + HeadXOffset, m_headTrans.localPosition.y + HeadYOffset, m_headTrans.localPosition.z + HeadZOffset);

            }
            CameraMoveTo(m_headTrans.localPosition, false);
        }
    }

    public void SetStageHelp(bool vis)
    {
        // The particle marks the available stage only when that stage is in this area and the head
        // is not resting at a blocker.
        if (vis &&
            GetMapAreaIndex(LocalUser.Current.StageAvailableCount) == m_curMapIndex
            && !IsHeadStopInBlocker())
        {
            m_helpParticle.SetActive(true);
            m_helpParticle.transform.position = m_mapStages[GetIndexFromStageNum(LocalUser.Current.StageAvailableCount)].position;
            // Only the x offset is applied here, unlike the head, which also gets the y and z
            // offsets.
            m_helpParticle.transform.LocalPositionX(m_helpParticle.transform.localPosition.x + HeadXOffset);
            m_helpParticle.transform.localScale = new Vector3(1, 1, 1);
            PlayLevelHelpParticle(true);
        }
        else
        {
            PlayLevelHelpParticle(false);
            m_helpParticle.SetActive(false);
        }
    }

    public void AddStagePartile(int stageNumber)
    {
    }
    /// <summary>
    /// On Riddle Stage Clicked
    /// </summary>
    /// <param name="riddleNumber">Riddle Stage Number</param>
    public void OnRiddleClicked(int riddleNumber)
    {
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("Button");
        }
        // Riddle clicks do nothing while riddle stages are disabled.
        if (GameEnviroment.Instance.EnableRiddleStage)
        {
            RiddleManager.Singleton.OnRiddleStageClick(riddleNumber);
        }
    }
    /// <summary>
    /// On Reward Clicked
    /// </summary>
    /// <param name="stageNum"></param>
    public void OnClickReward(int stageNum)
    {
        // Time stages open their info window; other keys above 1000 show the blocker reward text
        // and smaller keys the stage reward text, and a key with no reward shows nothing.
        if (TimeStageManager.Instance.IsTimeStage(stageNum))
        {
            UIWindowManager.Singleton.GetUIWindow<UITimeStageInfo>().RefreshRewards(stageNum);
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UITimeStageInfo>());
        }
        else
        {

            LevelRewards rewards = null;
            if (m_levelRewardsMap.TryGetValue(stageNum, out rewards))
            {
                if (stageNum > 1000)
                {
                    InGameNoticeManager.Instance.AddNotice(Localization.Get("RewardDescribeBlocker") + Localization.Get(rewards.describe), 1.5f);
                }
                else
                {
                    InGameNoticeManager.Instance.AddNotice(string.Format(Localization.Get("RewardDescribeStage"), stageNum) + " " + Localization.Get(rewards.describe), 1.5f);
                }
            }
        }


    }

    public void OnStageClicked(int stageNum = 0)
    {
        AudioController.Play("Button");
        // A stage number of 0 means the player's available stage.
        if (stageNum == 0)
        {
            GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;
        }
        else
        {
            GlobalVars.CurStageNum = stageNum;
        }


        // Without a usable heart, the clicked stage is remembered for the no-hearts window;
        // otherwise the stage info opens and the camera moves to the stage.
        if (!HeartManager.CanUseHeart())
        {
            UINoMoreHearts.ClickedStageNumber = GlobalVars.CurStageNum;
            LoginState.Instance.PopNoMoreHeart();
        }
        else
        {
            LoginState.Instance.PopUpStageInfo();
            MoveToStage(GlobalVars.CurStageNum);
        }
    }

    public void ClickStage(int stageNumber)
    {
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("Button");
        }
        
        // Loads the stage's area first, which does nothing when it is already shown, so the index
        // below is valid.
        ChangeMapArea(GetMapAreaIndex(stageNumber));

        if (!HeartManager.CanUseHeart())
        {
            LoginState.Instance.PopNoMoreHeart();
            return;
        }
        else
        {
            GlobalVars.CurStageNum = stageNumber;
            LoginState.Instance.PopUpStageInfo();

            int destStageIndex = GetIndexFromStageNum(stageNumber);
            CameraMoveTo(m_mapStages[destStageIndex].localPosition, true);
        }
    }

    public void OnBlockerClicked()
    {
        if (m_currentBlockerTrans == null)
            return;

        // The local number is read after the "Blocker" prefix of the object name, so "Blocker2"
        // maps to this area's second blocker entry and then to its index in the global blocker
        // list.
        int localBlockIndex = Convert.ToInt32(m_currentBlockerTrans.name.Substring(7));
        BlockerData blockData = CapsConfig.MapBlockers[m_curMapIndex][localBlockIndex - 1];
        GlobalVars.CurBlockerIndex = CapsConfig.Blockers.FindIndex(p => p.Stage == blockData.Stage);
        GlobalVars.CurStageNum = CapsConfig.Blockers[GlobalVars.CurBlockerIndex].Stage;

        AudioController.Play("Button");
        CameraMoveTo(m_currentBlockerTrans.localPosition, true);
        if (LocalUser.Current.StageStars.Take(LocalUser.Current.StageAvailableCount).Sum()
            < CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar)
        {
            // The stars of the first available-count stages are summed against the blocker's
            // requirement, choosing the window that still asks for stars or the one that completes
            // the unlock.
            GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIBlocker>());
        }
        else
        {
            GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIBlockComplete>());
        }
    }

    public void SetMySocialHead(Texture2D texture)
    {
        m_headTrans.FindComponent<Component>("MySocialHead").gameObject.SetActive(true);
        m_headTrans.FindComponent<Component>("Headloading").gameObject.SetActive(false);

        var head3d = m_headTrans.FindComponent<Component>("SocialHead3d").gameObject;
        head3d.SetActive(true);
        // The texture is assigned through .material, which gives this renderer its own material
        // instance rather than changing the shared one.
        head3d.GetComponent<Renderer>().material.mainTexture = texture;
    }

    public void OnDragStart(Gesture gesture)
    {
        if (m_moveToCallback != null)
            return;

        // The drag is measured from the target z and finger height at touch start, so a drag
        // continues from where the camera is heading.
        startZ = m_targetZ;
        fingerStartY = gesture.position.y;
    }

    public void OnDrag(Gesture gesture)
    {
        if (m_moveToCallback != null)
        {
            return;
        }

        if (CameraEffectManager.Singleton.Blured || m_moveToType != MoveFlow.None)
            return;
        // Finger travel is scaled from screen pixels by BaseApplication Height / Screen.height and
        // then by 0.4. With a ratio of 2, a 100 px move up gives 80, so the target z drops by 80
        // before clamping.
        float newY = gesture.position.y - fingerStartY;
        newY = newY * BaseApplication.BaseSingleton.Height / Screen.height;
        newY *= 0.4f;
        float newZ = (startZ - newY);
        if (newZ > m_endPos)
        {
            newZ = m_endPos;
        }
        if (newZ < m_startPos)
        {
            newZ = m_startPos;
        }
        m_targetZ = newZ;
    }

    /// <summary>
    /// Drag anchors recorded by OnDragStart.
    /// </summary>
    private float startZ;
    private float fingerStartY;

    /// <summary>
    /// Camera move to a specific position
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="bLerp">Should lerp</param>
    public void CameraMoveTo(Vector3 pos, bool bLerp)
    {

        // Only z of the given position is used, clamped to the area's camera range; with bLerp
        // false the camera also jumps there at once.
        float newZ = (pos.z);
        if (newZ > m_endPos)
        {
            newZ = m_endPos;
        }
        if (newZ < m_startPos)
        {
            newZ = m_startPos;
        }
        m_targetZ = newZ;

        if (!bLerp)
        {
            cameraTarget.LocalPositionZ(m_targetZ);
        }
    }

    /// <summary>
    /// Whether the is head stop in blocker
    /// 
    /// 首先判断当前地图的stageAvailableCount 是否等于finishedStageCount，表示为当前面前stage完成，进入下一个stage工程
    ///  （head不是停在blocker，就是正在去下一个stage）
    ///  
    /// 当一个地图解锁到下一个stage的时候，stageAvailable会加1
    /// 
    /// 当前等于堵塞的时候， finishedStageCount 应该是优先等于 blocker stage的
    /// </summary>
    /// <returns></returns>
    public bool IsHeadStopInBlocker()
    {
        // True only when the available stage is in the current area, the finished stage is a
        // blocker stage equal to the available stage, and it is not the final stage. With a
        // blocker at 20, finished 20 and available 20 give true; after UnlockBlocker sets
        // available to 21, it gives false.
        int mapAreaIndex = GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
        if (mapAreaIndex != m_curMapIndex)
        {
            return false;
        }

        bool bFindBlockStage = false;
        for (int i = 0; i < CapsConfig.Blockers.Count; i++)
        {
            if (LocalUser.Current.FinishedStageCount == CapsConfig.Blockers[i].Stage)
            {
                bFindBlockStage = true;
                break;
            }
        }
        if (!bFindBlockStage)
        {
            return false;
        }

        return LocalUser.Current.FinishedStageCount == LocalUser.Current.StageAvailableCount && LocalUser.Current.FinishedStageCount != CapsConfig.TotalStageCount;
    }

    public static bool IsBlockerLevel(int buttonStageNum)
    {
        // True when any configured blocker sits at the given stage.
        return CapsConfig.Blockers.FindIndex(p => p.Stage == buttonStageNum) > -1;
    }

    /// <summary>
    /// Refresh all friends heads, at most 9
    /// </summary>
    /// <param name="stage"></param>
    public void RefreshFriendHeads(int stage)
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
            return;

        if (CloudLoginManager.Instance.CurrentUser.Friends.Count == 0)
            return;

        #region Hide heads
        // The player's own available stage shows no friend group, because the player's head stands
        // there.
        if (stage == LocalUser.Current.StageAvailableCount)
        {
            if (m_SocialHeadsMap.ContainsKey(stage))
            {
                m_SocialHeadsMap[stage].gameObject.SetActive(false);
            }
            return;
        }
        #endregion

        #region Friends stay at the stage
        // Friends are grouped by their available stage; a stage with none hides any existing
        // group.
        var list = CloudLoginManager.Instance.CurrentUser.Friends.Where(p => p.AvailabeStage == stage).ToList();
        if (list.Count == 0)
        {
            if (m_SocialHeadsMap.ContainsKey(stage))
            {
                m_SocialHeadsMap[stage].gameObject.SetActive(false);
            }
            return;
        }
        #endregion
        Transform socialHeadTrans = null;
        Vector3 pos = Vector3.zero;
        pos = m_mapStages[GetIndexFromStageNum(stage)].position;

        // A group is created once per stage from the template under the current area and reused on
        // later refreshes.
        if (m_SocialHeadsMap.ContainsKey(stage))
        {
            socialHeadTrans = m_SocialHeadsMap[stage];
        }
        else
        {
            socialHeadTrans = m_socialHeadItem.gameObject.Instantiate().transform;
            socialHeadTrans.gameObject.SetActive(true);
            socialHeadTrans.parent = m_curMapAreaObj.transform;
            m_SocialHeadsMap.Add(stage, socialHeadTrans);
        }

        socialHeadTrans.gameObject.SetActive(true);
        socialHeadTrans.position = pos;
        socialHeadTrans.localPosition = new Vector3(socialHeadTrans.localPosition.x + HeadXOffset, socialHeadTrans.localPosition.y + HeadYOffset, socialHeadTrans.localPosition.z + HeadZOffset);

        //Maximum 9 friends
        int FRINED_COUNT = 9;
        // At most nine friends are shown, in slots SocialHead0 to SocialHead8, and unused slots
        // are hidden.
        int count = list.Count > FRINED_COUNT ? FRINED_COUNT : list.Count;
        for (int col = 0; col < FRINED_COUNT; col++)
        {
            Transform fxzRoot = socialHeadTrans.FindComponent<Transform>("SocialHead" + col);
            if (col < count)
            {
                // Each visible slot moves right by col × 0.3 from its current x, fanning the heads
                // out.
                fxzRoot.LocalPositionX(fxzRoot.localPosition.x + col * 0.3f);
                CloudFriendData friendData = list[col];
                TransformDataManager.Instance.SetTransData(fxzRoot, friendData);
                fxzRoot.gameObject.SetActive(true);
                var headNetImg = fxzRoot.FindComponent<Transform>("SocialHead3d");
                var loading = fxzRoot.FindComponent<Transform>("HeadLoading");
                var headCloud = fxzRoot.FindComponent<MeshAtlas>("CloudHead");

                var netImg = headNetImg.GetComponent<Renderer>();
                int _mapIndex = CurrentMapIndex;
                // Head values containing http are downloaded; the callback applies the texture
                // only if the area has not changed in the meantime, because the group belongs to
                // the area that existed when the download started.
                if (!string.IsNullOrEmpty(friendData.HeadUrl) && friendData.HeadUrl.Contains("http"))
                {
                    headNetImg.gameObject.SetActive(true);
                    loading.gameObject.SetActive(true);
                    CloudLoginManager.Instance.DownLoadHead(friendData.HeadUrl, (img) =>
                    {
                        if (_mapIndex == CurrentMapIndex)
                        {
                            loading.gameObject.SetActive(false);
                            netImg.material.mainTexture = img;
                        }
                    });
                }
                else
                {
                    if (headCloud != null)
                    {
                        headCloud.gameObject.SetActive(true);
                        if (!string.IsNullOrEmpty(friendData.HeadUrl))
                        {
                            // Any other head value is used as a local sprite number, with Head1 as
                            // the default when it is empty.
                            headCloud.spriteName = "Head" + friendData.HeadUrl;
                        }
                        else
                        {
                            headCloud.spriteName = "Head1";
                        }
                    }
                    loading.gameObject.SetActive(false);
                    netImg.material.mainTexture = null;
                }
            }
            else
            {
                fxzRoot.gameObject.SetActive(false);
            }
        }
    }

    public virtual void ShowStageEffect(int num)
    {

    }

    public virtual TimeNumber3D RefreshRiddleStage(Transform parent,int level)
    {
        // The base version only clears the riddle's children and returns null.
        NGUITools.DestroyChildren(parent);
        return null;
    }

    public virtual void RefreshRiddleFTUE(Transform riddle,int stage)
    {

    }

    protected virtual void PlayLevelHelpParticle(bool b)
    {
        if (b)
        {
            m_helpParticle.GetComponent<ParticleSystem>().Play(true);
        }
        else
        {
            m_helpParticle.GetComponent<ParticleSystem>().Stop();
        }
    }

    /// <summary>
    /// Starts the timer for a move whose endpoints are already set, such as the one UnlockBlocker
    /// prepares, so Update begins animating it.
    /// </summary>
    public void SetNewStageMoveStart()
    {
        m_newStageMoveStartTime = Timer.GetSysTimeSinceStartUp();
    }
    #endregion

    protected enum BlockerState
    {
        UnReached,
        Available,
        Passed,
        /// <summary>
        /// NotArrived shares UnReached's value, so the two names are interchangeable.
        /// </summary>
        NotArrived = UnReached
    }
}

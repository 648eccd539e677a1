/*
 * Runs the app's core loop as a single instance: a MonoBehaviour passed in through
 * mCoroutineStarter starts coroutines, and the Update, FixedUpdate and OnGUI methods here are
 * called each frame. A current State runs inside this loop. States are built once by the
 * subclass's DoCreateState, cached by integer id, and switched either at once or on the next
 * frame. An old state is torn down one frame after the switch. Background work queued by RunAsync
 * or RunInMainThread is collected in Update, and its callbacks run there. CalcWH sizes the two
 * NGUI roots and the camera FOVs from the screen shape. Pause and quit save the accumulated play
 * time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class BaseApplication
{
    /// <summary>
    /// Set by the first constructor call; a second construction throws, so only one instance can
    /// exist.
    /// </summary>
    public static BaseApplication BaseSingleton
    {
        get;
        private set;
    }
    public StateEnum CurStateEnum { 
        get;
        set; }
    protected float m_startAppTime = 0.0f;
    protected float m_playTime = 0.0f;
    public int Height { get; set; }
    public int Width { get; set; }
    public float Factor3D { get; set; }

    public bool IsWideMode { get; set; }
    /// <summary>
    /// Virtual height used for both UI roots in wide mode. Factor3D is measured against it.
    /// </summary>
    public int HeightWhenWideMode = 960;
    /// <summary>
    /// Virtual width used in narrow mode; the virtual height then follows the screen aspect.
    /// </summary>
    public int WidthWhenNotWideMode = 640;
    public State mCurGameState
    {
        get;
        private set;
    }

    public MonoBehaviour mCoroutineStarter
    {
        private get;
        set;
    }
    /// <summary>
    /// Cache of created states keyed by state id, so OnCreate runs only once per id however often
    /// that state is entered.
    /// </summary>
    protected Dictionary<int, State> m_stageMap = new Dictionary<int,State>();
    /// <summary>
    /// Pending state id for the next frame; -1 means nothing is pending.
    /// </summary>
    private int m_changeStateNextFrame = -1;

    /// <summary>
    /// Set when Escape goes down and cleared when it comes up, so a full press-and-release fires
    /// OnBackKey once.
    /// </summary>
    private bool backKeyPress = false;
    private State mOldGameState;

    /// <summary>
    /// Pairs a background thread with the callback Update runs after that thread has ended. Entries
    /// from RunInMainThread have no thread and set isEnd instead.
    /// </summary>
    struct ThreadBind
    {
        public System.Threading.Thread thread;
        public System.Action callback;
        public System.Action threadProc;
        public bool isEnd;
        public void Proc()
        {
            threadProc();
        }
    }

    private List<ThreadBind> m_threadBinds = new List<ThreadBind>();

    public BaseApplication()
    {
        if (BaseSingleton == null)
        {
            BaseSingleton = this;
        }
        else
        {
            throw new System.Exception();
        }
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            Application.targetFrameRate = 0;
        }
        else
        {
            Application.targetFrameRate = 50;
        }
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    /// <summary>
    /// Any width/height ratio above 0.64 counts as wide. Example: 1280x768 gives ratio 1.67, so
    /// wide; factor = 768/960 = 0.8, Width = 1600, Height = 960, Factor3D = 1. Example: 600x1000
    /// gives ratio 0.6, so narrow; factor = 600/640 = 0.9375, Height = 1066, Width = 640, Factor3D
    /// ≈ 0.90. This method only ever sets IsWideMode to true.
    /// </summary>
    public virtual void CalcWH()
    {
        GameObject go = GameObject.Find("NGUIRootGameArea");
        UIRoot root = go.GetComponent<UIRoot>();
        go = GameObject.Find("NGUIRootUI");
        UIRoot rootUI = go.GetComponent<UIRoot>();
        int realHeight;
        int realWidth;
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            realHeight = 768;
            realWidth = 1280;
            // On the Windows player the window is forced to 1280x768, and that size is used
            // instead of the current screen size.
            Screen.SetResolution(realWidth, realHeight, false);
        }
        else
        {
            realHeight = Screen.height;
            realWidth = Screen.width;
        }
        float ratio = (float)realWidth / (float)realHeight;
        if (ratio > 0.64)
        {
            IsWideMode = true; ;
        }
        if (IsWideMode)
        {
            float factor = (float)realHeight / (float)HeightWhenWideMode;
            root.manualHeight = HeightWhenWideMode;
            root.maximumHeight = HeightWhenWideMode;
            root.minimumHeight = HeightWhenWideMode;
            rootUI.manualHeight = HeightWhenWideMode;
            rootUI.maximumHeight = HeightWhenWideMode;
            rootUI.minimumHeight = HeightWhenWideMode;
            Width = (int)((float)realWidth / factor);
        }
        else
        {
            float factor = (float)realWidth / (float)WidthWhenNotWideMode;
            root.manualHeight = (int)((float)realHeight / factor);
            root.minimumHeight = root.manualHeight;
            root.maximumHeight = root.manualHeight;
            rootUI.manualHeight = (int)((float)realHeight / factor);
            rootUI.minimumHeight = rootUI.manualHeight;
            rootUI.maximumHeight = rootUI.manualHeight;
            Width = WidthWhenNotWideMode;
        }
        if (IsWideMode)
        {
            CameraEffectManager.FocusFOV = 21.0f;
            CameraEffectManager.BaseFOV = 23.0f;
        }
        else
        {
            CameraEffectManager.FocusFOV = 24.0f;
            CameraEffectManager.BaseFOV = 28.0f;
        }
        Height = rootUI.manualHeight;
        Factor3D = (float)HeightWhenWideMode / Height;
        Debug.Log("Width = " + Width + "Height = " + Height + "Factor = " + Factor3D);
    }

    public virtual void OnApplicationQuit()
    {
        DB.SetFloat("PlayTime", GetPlayTime());
        TalkingDataGA.OnEnd();
    }

    /// <summary>
    /// Adds the time since the last resume to the play time loaded from DB, then drops the
    /// fraction, so the float result is whole seconds.
    /// </summary>
    public float GetPlayTime()
    {
        float singlePlayTime = Time.realtimeSinceStartup - m_startAppTime;
        return (int)(m_playTime + singlePlayTime);
    }

    public float GetSinglePlayTime()
    {
        Debug.Log(Time.realtimeSinceStartup - m_startAppTime + "秒!");
        return (int)(Time.realtimeSinceStartup - m_startAppTime);
    }

    /// <summary>
    /// Pausing saves the total play time. Resuming reloads that total and restarts the session
    /// clock, so the time spent paused is not counted.
    /// </summary>
    public virtual void OnApplicationPause(bool bPause)
    {
        Debug.Log("App Paused = " + bPause);
        if (bPause)
        {
            DB.SetFloat("PlayTime", GetPlayTime());
            if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)
            {
                TalkingDataGA.OnEnd();
            }
            Adjust.Instance.onPause();
        }
        else
        {
            Adjust.Instance.onResume();
            TalkingDataGA.OnStart(GameEnviroment.Instance.TA_AppId, GameEnviroment.Instance.ChannelName);
            m_playTime = DB.GetFloat("PlayTime");
            m_startAppTime = Time.realtimeSinceStartup;
        }
    }

    public void StartCoroutine(IEnumerator coroutine)
    {
        if (mCoroutineStarter == null)
        {
            Debug.LogError("Can't start coroutine because mCoroutineStarter undefine");
            return;
        }
        mCoroutineStarter.StartCoroutine(coroutine);
    }

    public void StopCoroutine(IEnumerator coroutine)
    {
        mCoroutineStarter.StopCoroutine(coroutine);
    }

	/// <summary>
	/// When async operation is enabled, threadProc runs on a background thread and threadEndCb runs
	/// later on the main thread, during the Update after the thread has died. Otherwise both run
	/// inline, in order, before this method returns.
	/// </summary>
	public void RunAsync(System.Action threadProc, System.Action threadEndCb)
	{
        if (GameEnviroment.Instance.EnableAsyncOperation)
        {
            ThreadBind bind = new ThreadBind();
            bind.threadProc = threadProc;
            bind.callback = threadEndCb;
            bind.thread = new System.Threading.Thread(bind.Proc);
            bind.thread.IsBackground = true;
            lock (m_threadBinds)
            {
                m_threadBinds.Add(bind);
            }
            bind.thread.Start();
        }
        else
        {
            if (threadProc != null)
            {
                threadProc();
            }
            if (threadEndCb != null)
                threadEndCb();
        }
	}

    /// <summary>
    /// Queues the callback with isEnd set, so the next Update runs it without waiting on any
    /// thread. When async operation is disabled, it runs at once instead.
    /// </summary>
    public void RunInMainThread(System.Action threadEndCb)
    {
        if (GameEnviroment.Instance.EnableAsyncOperation)
        {
            ThreadBind bind = new ThreadBind();
            bind.callback = threadEndCb;
            bind.isEnd = true;
            lock (m_threadBinds)
            {
                m_threadBinds.Add(bind);
            }
        }
        else if(threadEndCb!=null)
        {
            threadEndCb();
        }
    }

    public virtual void Init()
    {
        Adjust.Instance.onCreate();
    }
    public void OnGUI()
    {
        if (mCurGameState != null)
        {
            mCurGameState.OnGUI();
        }
        // OnGUI is called for several event types each frame; the window manager draws only on
        // Repaint.
        if (Event.current.type == EventType.Repaint)
        {
            UIWindowManager.Singleton.OnGUI();
        }
        DoOnGUI();
    }
    protected virtual void DoOnGUI()
    {
    }
    public void FixedUpdate()
    {
        if (mCurGameState != null)
        {
            mCurGameState.FixedUpdate();
        }
        DoFixedUpdate();
    }
    public void ChangeStateNextFrame(int changeToState)
    {
        m_changeStateNextFrame = changeToState;
    }
    /// <summary>
    /// The old state is not torn down here. Update calls its DeInitState on the next frame, after
    /// the new state's InitState has already run.
    /// </summary>
    public void ChangeState(int changeToState)
    {
        if (mCurGameState != null)
        {
            mOldGameState = mCurGameState;
        }
        mCurGameState = CreateState(changeToState);
        mCurGameState.InitState();
    }
    /// <summary>
    /// CurStateEnum is updated even when the state comes from the cache. New states get OnCreate
    /// before they are cached.
    /// </summary>
    protected State CreateState(int statEnum)
    {
        Debug.Log("Create state 1");
        CurStateEnum = (StateEnum)statEnum;
        State s;
        if (m_stageMap.TryGetValue(statEnum, out s))
        {
            return s;
        }
        Debug.Log("Create state 2");
        s = DoCreateState(statEnum);
        s.OnCreate();
        m_stageMap.Add(statEnum, s);
        return s;
    }
    protected virtual State DoCreateState(int statEnum)
    {
        return null;
    }
    /// <summary>
    /// A deferred state change is applied here, before the timers advance, so it happens after the
    /// current state's Update for this frame.
    /// </summary>
    protected virtual void DoUpdate()
    {
        if (m_changeStateNextFrame > -1)
        {
            ChangeState(m_changeStateNextFrame);
            m_changeStateNextFrame = -1;
        }
        Timer.s_currentGameTime += Time.deltaTime;
        Timer.s_deltaGameTime = Time.deltaTime;
        Timer.s_currentTime += Time.deltaTime;
        Timer.s_deltaTime = Time.deltaTime;
        Timer.Update();
        if (CameraEffectManager.Singleton != null)
            CameraEffectManager.Singleton.Update();
        if (FlyEffectManager.Singleton != null)
        {
            FlyEffectManager.Singleton.Update();
        }
        if (EffectAnimationManager.Singleton != null)
        {
            EffectAnimationManager.Singleton.Update();
        }
    }
    /// <summary>
    /// Rounds toward zero to the size of one screen pixel in virtual units. Example: Width 640 on a
    /// 1280-pixel screen gives a step of 0.5, so 3.7 becomes 3.5 and -3.7 becomes -3.5.
    /// </summary>
    public float SnapX(float x)
    {
        float factorX = (float)Width / (float)Screen.width;
        if (x > 0)
            return Mathf.Floor(x / factorX) * factorX;
        else
    
            return -Mathf.Floor(Mathf.Abs(x) / factorX) * factorX;
    }
    /// <summary>
    /// Uses a plain Floor, so negative values round away from zero: with a step of 0.5, -3.7
    /// becomes -4.0.
    /// </summary>
    public float SnapY(float y)
    {
        float factorY = (float)Height / (float)Screen.height;
        return Mathf.Floor(y / factorY) * factorY;
    }
    protected virtual void DoFixedUpdate()
    {
        if (FlyEffectManager.Singleton != null)
        {
            FlyEffectManager.Singleton.FixedUpdate();
        }
        ResourceManager.Singleton.Update();
        if (PaymentManager.GetInstance() != null)
            PaymentManager.GetInstance().Update();
        WindowHelper.Update();
        GameObjectPool.Instance.PoolUpdate();
    }
    /// <summary>
    /// Any exception thrown in this frame's work is logged, so the loop keeps running on later
    /// frames.
    /// </summary>
    public void Update()
    {
        try
        {
            if (mOldGameState != null)
            {
                mOldGameState.DeInitState();
                mOldGameState = null;
                // Assets are unloaded and the GC runs only after the old state has let go of its
                // resources.
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }
            if (mCurGameState != null)
            {
                mCurGameState.Update();
            }
            DoUpdate();
            if (UIWindowManager.Singleton != null)
            {
                UIWindowManager.Singleton.Update();
            }
            if (UIDrawer.Singleton != null)
            {
                UIDrawer.Singleton.Update();
            }
            if (!backKeyPress && Input.GetKeyDown(KeyCode.Escape))
            {
                backKeyPress = true;
            }
            if (backKeyPress && Input.GetKeyUp(KeyCode.Escape))
            {
                if (mCurGameState != null)
                {
                    mCurGameState.OnBackKey();
                }
                backKeyPress = false;
            }
            lock (m_threadBinds)
            {
            if (m_threadBinds.Count > 0)
            {
                // Walks backwards so that RemoveAt does not shift entries that have not been
                // checked yet. isEnd is tested first, so entries without a thread never touch
                // thread.
                for (int i = m_threadBinds.Count; i > 0; i--)
                {
                    if ((m_threadBinds[i - 1].isEnd) || !m_threadBinds[i - 1].thread.IsAlive)
                    {
                        System.Action cb = m_threadBinds[i - 1].callback;
                        m_threadBinds.RemoveAt(i - 1);
                        if (cb != null)
                        {
                            // Each callback is guarded on its own, so one failure does not stop
                            // the rest. Callbacks run while the list lock is held.
                            try
                            {
                                cb();
                            }
                            catch (System.Exception ex)
                            {
                                Debug.LogError(ex);
                            }
                        }
                    }
                }
            }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }

   
}

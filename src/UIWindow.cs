using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// A window: the object instantiated from its prefab "UIPerfab/&lt;prefabName&gt;" under an anchor of the UI or the
/// game camera (UIWindowManager creates each one once). ShowWindow/HideWindow play the show/hide effect
/// (EffectTime long; the ShowSimpleUIEffect parts of the window grow in), then run the given callbacks.
/// </summary>
public class UIWindow
{
    public enum WindowCamera
    {
        GameCamera,
        UICamera,
    }

    private const float EffectTime = 0.3f;

    public GameObject mUIObject;
    public string prefabName;

    private UIWindowStateEnum m_state = UIWindowStateEnum.Hide;
    private float m_effectStartTime;
    private ShowSimpleUIEffect[] m_showEffects = new ShowSimpleUIEffect[0];
    private Action m_showCallback;
    private Action m_hideCallback;

    public UIWindowStateEnum uiWindowState
    {
        get { return m_state; }
    }

    /// <summary>Shown or being shown.</summary>
    public bool Visible
    {
        get { return m_state == UIWindowStateEnum.Show || m_state == UIWindowStateEnum.PlayingShowEffect; }
    }

    public WindowCamera CurWindowCamera { get; set; }

    /// <summary>The camera that draws the window.</summary>
    public Camera CurCamera
    {
        get { return UIWindowManager.Singleton.GetCamera(CurWindowCamera); }
    }

    /// <summary>The application's current state, whose popups the window is among.</summary>
    protected State mCurGameState
    {
        get { return BaseApplication.BaseSingleton.mCurGameState; }
    }

    public virtual UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Center;
    }

    public virtual WindowCamera GetDefaultCamera()
    {
        return WindowCamera.UICamera;
    }

    public virtual void OnCreate()
    {
    }

    public virtual void OnShow()
    {
    }

    public virtual void OnHide()
    {
    }

    public virtual void OnUpdate()
    {
    }

    /// <summary>The window is closed (not just hidden) as a popup: State.ClosePopUpWindow(true, ...).</summary>
    public virtual void OnCloseWindow()
    {
    }

    public virtual void OnShowEffectPlayOver()
    {
    }

    /// <summary>One part's show effect is over; effectName is the part's object name.</summary>
    public virtual void OnShowEffectPlayOver(string effectName)
    {
    }

    public virtual void OnHideEffectPlayOver()
    {
    }

    /// <summary>Runs once, when the window's next show is over.</summary>
    public void SetShowWindowCallback(Action callback)
    {
        m_showCallback = callback;
    }

    /// <summary>Runs once, when the window's next hide is over.</summary>
    public void SetHideWindowCallback(Action callback)
    {
        m_hideCallback = callback;
    }

    public void ShowWindow(Action callback = null)
    {
        m_showCallback += callback;
        if (Visible)
            return;
        mUIObject.SetActive(true);
        EnableColliders(true);
        m_state = UIWindowStateEnum.PlayingShowEffect;
        m_effectStartTime = Timer.GetSysTimeSinceStartUp();
        m_showEffects = mUIObject.GetComponentsInChildren<ShowSimpleUIEffect>(true);
        foreach (ShowSimpleUIEffect effect in m_showEffects)
            effect.Play();
        OnShow();
    }

    /// <summary>Hides the window, with its hide effect or (bPlayEffect false) at once.</summary>
    public void HideWindow(bool bPlayEffect = true)
    {
        if (m_state == UIWindowStateEnum.Hide)
            return;
        if (m_state != UIWindowStateEnum.PlayingHideEffect)
        {
            m_state = UIWindowStateEnum.PlayingHideEffect;
            m_effectStartTime = Timer.GetSysTimeSinceStartUp();
            OnHide();
        }
        if (!bPlayEffect)
            EndHideEffect();
    }

    public void HideWindow(Action callback)
    {
        m_hideCallback += callback;
        HideWindow(true);
    }

    /// <summary>Plays the effects on (UIWindowManager.Update, every frame) and runs the window's OnUpdate while it is up.</summary>
    public void Update()
    {
        float t = (Timer.GetSysTimeSinceStartUp() - m_effectStartTime) / EffectTime;
        if (m_state == UIWindowStateEnum.PlayingShowEffect)
        {
            foreach (ShowSimpleUIEffect effect in m_showEffects)
                if (effect != null)
                    effect.Sample(t);
            if (t >= 1f)
            {
                m_state = UIWindowStateEnum.Show;
                foreach (ShowSimpleUIEffect effect in m_showEffects)
                    if (effect != null)
                        OnShowEffectPlayOver(effect.name);
                OnShowEffectPlayOver();
            }
        }
        else if (m_state == UIWindowStateEnum.PlayingHideEffect && t >= 1f)
        {
            EndHideEffect();
        }
        if (m_state == UIWindowStateEnum.Show && m_showCallback != null)
            Run(ref m_showCallback);
        if (m_state == UIWindowStateEnum.Hide && m_hideCallback != null)
            Run(ref m_hideCallback);
        if (m_state != UIWindowStateEnum.Hide)
            OnUpdate();
    }

    private void EndHideEffect()
    {
        m_state = UIWindowStateEnum.Hide;
        if (mUIObject != null)
            mUIObject.SetActive(false);
        OnHideEffectPlayOver();
    }

    private static void Run(ref Action callback)
    {
        Action run = callback;
        callback = null;
        run();
    }

    public T GetChildComponent<T>(string componentName) where T : Component
    {
        return UIToolkits.FindComponent<T>(mUIObject.transform, componentName);
    }

    public bool AddChildComponentMouseClick(string componentName, EventDelegate.Callback callback)
    {
        return UIToolkits.AddChildComponentMouseClick(mUIObject.transform, componentName, callback);
    }

    public bool AddButtonClick(string buttonName, EventDelegate.Callback callback)
    {
        return AddChildComponentMouseClick(buttonName, callback);
    }

    /// <summary>Lets the window's colliders take touches or not (a shown window takes them again).</summary>
    public void EnableColliders(bool enable)
    {
        foreach (Collider collider in mUIObject.GetComponentsInChildren<Collider>(true))
            collider.enabled = enable;
    }

    protected static T Instantiate<T>(T original) where T : Object
    {
        return Object.Instantiate(original);
    }

    protected static void Destroy(Object obj)
    {
        Object.Destroy(obj);
    }
}

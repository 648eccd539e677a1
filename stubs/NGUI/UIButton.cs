// Stand-in for NGUI's UIButtonColor, UIButton, UIEventListener (Tasharen NGUI): click handling; the host sends "OnClick".
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public enum State { Normal, Hover, Pressed, Disabled }

    [SerializeField] protected State m_state = State.Normal;
    public State state { get { return m_state; } }

    public virtual void SetState(State state, bool instant)
    {
        m_state = state;
    }
}

public class UIButton : UIButtonColor
{
    // The button whose onClick handlers are running.
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    public bool pixelSnap;

    [SerializeField] internal bool m_isEnabled = true;   // false: as NGUI's disabled collider, no clicks reach the object
    [SerializeField] string m_normalSprite;

    public bool isEnabled
    {
        get { return enabled && m_isEnabled; }
        set
        {
            if (isEnabled == value) return;
            m_isEnabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    // The sprite shown in the Normal state: the UISprite on the button's object.
    public string normalSprite
    {
        get
        {
            if (m_normalSprite == null)
            {
                UISprite sprite = GetComponent<UISprite>();
                if (sprite != null) m_normalSprite = sprite.spriteName;
            }
            return m_normalSprite;
        }
        set
        {
            m_normalSprite = value;
            if (m_state == State.Normal) SetSprite(value);
        }
    }

    public override void SetState(State state, bool instant)
    {
        base.SetState(state, instant);
        if (state == State.Normal && m_normalSprite != null) SetSprite(m_normalSprite);
    }

    void SetSprite(string name)
    {
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null) sprite.spriteName = name;
    }

    protected virtual void OnClick()
    {
        if (!isEnabled) return;
        UIButton previous = current;
        current = this;
        EventDelegate.Execute(onClick);
        current = previous;
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }

    void OnClick() { if (onClick != null && !Blocked()) onClick(gameObject); }

    bool Blocked()
    {
        UIButton button;
        return gameObject.TryGetComponent(out button) && !button.m_isEnabled;
    }
}

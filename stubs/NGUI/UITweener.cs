// Stand-in for NGUI's UITweener, TweenAlpha/Color/Position/Rotation/Scale and AnimationOrTween.Direction (Tasharen NGUI):
// tweens that move a value of their object from `from` to `to` over `duration` seconds of game time.
using System.Collections.Generic;
using UnityEngine;

namespace AnimationOrTween
{
    public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }
}

// Not abstract, so that a placeholder prefab can carry a plain one (it runs its onFinished and moves nothing).
public class UITweener : MonoBehaviour
{
    public AnimationCurve animationCurve;   // null: linear
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float m_factor;
    float m_sign = 1f;
    bool m_started;
    [SerializeField] bool m_played;   // played or sampled once: a copy of it is not a waiting placeholder
    float m_wait;

    public AnimationOrTween.Direction direction
    {
        get { return m_sign < 0f ? AnimationOrTween.Direction.Reverse : AnimationOrTween.Direction.Forward; }
        set { m_sign = value == AnimationOrTween.Direction.Reverse ? -1f : 1f; }
    }

    // A tween on a placeholder prefab waits to be played, as the prefab's tweens do.
    protected void Awake()
    {
        if (gameObject.IsOpen && !m_played) enabled = false;
    }

    protected void Update()
    {
        float dt = Time.deltaTime;
        if (!m_started) { m_started = true; m_wait = delay; }
        if (m_wait > 0f) { m_wait -= dt; return; }

        m_factor += (duration > 0f ? dt / duration : 1f) * m_sign;
        if (duration <= 0f || m_factor > 1f || m_factor < 0f)
        {
            m_factor = Mathf.Clamp01(m_factor);
            Sample(m_factor, true);
            enabled = false;
            EventDelegate.Execute(onFinished);
        }
        else Sample(m_factor, false);
    }

    public void Sample(float factor, bool isFinished)
    {
        m_played = true;
        float f = Mathf.Clamp01(factor);
        OnUpdate(animationCurve != null ? animationCurve.Evaluate(f) : f, isFinished);
    }

    public void Play(bool forward)
    {
        m_played = true;
        m_sign = forward ? 1f : -1f;
        if (!enabled) { enabled = true; m_started = false; }
        Update();
    }

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    // Back to the start of the current direction: the `from` end when forward, the `to` end when reverse.
    public void ResetToBeginning()
    {
        m_started = false;
        m_factor = m_sign < 0f ? 1f : 0f;
        Sample(m_factor, false);
    }

    protected virtual void OnUpdate(float factor, bool isFinished) { }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float f, bool isFinished)
    {
        transform.localPosition = from * (1f - f) + to * f;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float f, bool isFinished)
    {
        transform.localScale = from * (1f - f) + to * f;
    }
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float f, bool isFinished)
    {
        transform.localRotation = Quaternion.Euler(from * (1f - f) + to * f);
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float f, bool isFinished)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null) widget.alpha = Mathf.Lerp(from, to, f);
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    protected override void OnUpdate(float f, bool isFinished)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null) widget.color = Color.Lerp(from, to, f);
    }
}

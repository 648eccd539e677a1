using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Times the UI's fly effects (a sprite flying from one screen point to another, e.g. coins to the HUD) and its named
/// tweener animations on a part of a window; each one's callback runs when it is over. No sprite is drawn here.
/// </summary>
public class FlyEffectManager
{
    private const float FlyTime = 0.8f;
    private const float TweenerAnimTime = 0.3f;

    public static FlyEffectManager Singleton { get; private set; }

    class Effect
    {
        public float endTime;
        public Action callback;
        public Transform target; // a tweener anim's part, shown when its animation starts
        public float startTime;
    }

    private readonly List<Effect> m_flyEffects = new List<Effect>();
    private readonly List<Effect> m_tweenerAnims = new List<Effect>();

    public FlyEffectManager()
    {
        Singleton = this;
    }

    public static void CheckInit()
    {
        if (Singleton == null)
            new FlyEffectManager();
    }

    public float AddFlyEffect(EffectSprite effectSprite, string spriteName, Vector3 fromScreenPos, Vector3 toScreenPos, float time, float delay, Action callback = null)
    {
        return AddFlyEffect(effectSprite, spriteName, null, null, fromScreenPos, toScreenPos, time, delay, callback);
    }

    public float AddFlyEffect(EffectSprite effectSprite, string spriteName, string trackName, Vector3 fromScreenPos, Vector3 toScreenPos, float time, float delay, Action callback)
    {
        return AddFlyEffect(effectSprite, spriteName, trackName, null, fromScreenPos, toScreenPos, time, delay, callback);
    }

    /// <summary>Flies the sprite along the named track (time 0: the track's own time) after delay seconds, then plays
    /// hitEffectName; returns the seconds until callback runs.</summary>
    public float AddFlyEffect(EffectSprite effectSprite, string spriteName, string trackName, string hitEffectName, Vector3 fromScreenPos, Vector3 toScreenPos, float time, float delay, Action callback)
    {
        float total = delay + (time > 0f ? time : FlyTime);
        m_flyEffects.Add(new Effect { endTime = Timer.GetSysTimeSinceStartUp() + total, callback = callback });
        return total;
    }

    public Transform AddTweenerAnim(string animName, Transform target, Action callback)
    {
        return AddTweenerAnim(animName, target, 0f, callback);
    }

    /// <summary>Plays the named animation on target after delay seconds; returns target.</summary>
    public Transform AddTweenerAnim(string animName, Transform target, float delay = 0f, Action callback = null)
    {
        float start = Timer.GetSysTimeSinceStartUp() + delay;
        m_tweenerAnims.Add(new Effect { endTime = start + TweenerAnimTime, callback = callback, target = target, startTime = start });
        return target;
    }

    public void Update()
    {
        // playing an animation on a part shows it (as NGUI's ActiveAnimation enables the object, then plays)
        foreach (Effect effect in m_tweenerAnims.FindAll(e => e.target != null && e.startTime <= Timer.GetSysTimeSinceStartUp()))
        {
            effect.target.gameObject.SetActive(true);
            effect.target = null;
        }
        RunFinished(m_tweenerAnims);
    }

    public void FixedUpdate()
    {
        RunFinished(m_flyEffects);
    }

    private static void RunFinished(List<Effect> effects)
    {
        float now = Timer.GetSysTimeSinceStartUp();
        foreach (Effect effect in effects.ToArray())
        {
            if (effect.endTime > now)
                continue;
            effects.Remove(effect);
            if (effect.callback != null)
                effect.callback();
        }
    }
}

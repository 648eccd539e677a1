using UnityEngine;

/// <summary>A part of a window that grows to its size while the window's show effect plays (UIWindow.ShowWindow);
/// when it is over the window hears OnShowEffectPlayOver(the part's name).</summary>
public class ShowSimpleUIEffect : MonoBehaviour
{
    private Vector3 m_scale;
    private bool m_playing;

    public void Play()
    {
        if (!m_playing)
            m_scale = transform.localScale;
        m_playing = true;
        Sample(0f);
    }

    /// <summary>t: 0 at the start of the effect, 1 at its end.</summary>
    public void Sample(float t)
    {
        if (!m_playing)
            return;
        transform.localScale = m_scale * Mathf.Clamp01(t);
        m_playing = t < 1f;
    }
}

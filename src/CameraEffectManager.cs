using UnityEngine;

/// <summary>
/// Blurs the game area (or the map) behind popups and menus: while blurred the map takes no touches and its camera
/// narrows from BaseFOV to FocusFOV; the full-screen color mask darkens in and out. BlurTime seconds, or at once.
/// </summary>
public class CameraEffectManager
{
    public static float BaseFOV = 28f;
    public static float FocusFOV = 24f;
    private const float BlurTime = 0.3f;
    private const float MaskAlpha = 0.6f;

    public static CameraEffectManager Singleton { get; private set; }

    public Camera m_map3DCamera;

    private UISprite m_colorMask;
    private float m_blur;
    private float m_blurTarget;
    private float m_maskAlpha;
    private float m_maskAlphaTarget;

    public bool Blured { get; private set; }

    public CameraEffectManager()
    {
        Singleton = this;
    }

    public void SetColorMask(UISprite mask)
    {
        m_colorMask = mask;
        Apply();
    }

    /// <summary>blur: blur or clear; rapid: at once; colorMask: darken with the color mask too.</summary>
    public void BlurGameArea(bool blur, bool rapid, bool colorMask)
    {
        Blured = blur;
        m_blurTarget = blur ? 1f : 0f;
        m_maskAlphaTarget = colorMask ? MaskAlpha : 0f;
        if (rapid)
        {
            m_blur = m_blurTarget;
            m_maskAlpha = m_maskAlphaTarget;
        }
        Apply();
    }

    public void EndBlurRapid()
    {
        BlurGameArea(false, true, false);
    }

    /// <summary>A camera shader effect (sphere) at a screen point: drawing only, nothing to do without a renderer.</summary>
    public void AddShpereEffect(float x, float y)
    {
    }

    /// <summary>A camera shader effect (shock waves) at a screen point: drawing only, nothing to do without a renderer.</summary>
    public void AddShockWavesEffect(float x, float y)
    {
    }

    public void Update()
    {
        float step = Time.deltaTime / BlurTime;
        m_blur = Toward(m_blur, m_blurTarget, step);
        m_maskAlpha = Toward(m_maskAlpha, m_maskAlphaTarget, step * MaskAlpha);
        Apply();
    }

    private static float Toward(float value, float target, float step)
    {
        return value < target ? Mathf.Min(value + step, target) : Mathf.Max(value - step, target);
    }

    private void Apply()
    {
        if (m_colorMask != null)
        {
            m_colorMask.alpha = m_maskAlpha;
            m_colorMask.gameObject.SetActive(m_maskAlpha > 0f);
        }
        if (m_map3DCamera != null)
            m_map3DCamera.fieldOfView = Mathf.Lerp(BaseFOV, FocusFOV, m_blur);
    }
}

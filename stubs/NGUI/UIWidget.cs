// Stand-in for NGUI's UIWidget, UILabel, UISprite, UITexture (Tasharen NGUI): widget state without drawing.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int depth;
    public int width = 100;
    public int height = 100;

    public float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }

    // Drawn: enabled, active and not fully transparent.
    public bool isVisible
    {
        get { return enabled && gameObject.activeInHierarchy && color.a > 0.001f; }
    }

    // No art here to size the widget by: only snaps its position to whole pixels.
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
    }
}

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline, Outline8 }

    public string text = "";
    public int fontSize = 16;
    public int spacingX;
    public int spacingY;
    public Effect effectStyle = Effect.None;
    public Color effectColor = Color.black;
    public Vector2 effectDistance = Vector2.one;
    public bool applyGradient;
    public Color gradientTop = Color.white;
    public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
}

public class UISprite : UIWidget
{
    public string spriteName;

    [SerializeField] float m_fillAmount = 1f;
    public float fillAmount
    {
        get { return m_fillAmount; }
        set { m_fillAmount = Mathf.Clamp01(value); }
    }
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

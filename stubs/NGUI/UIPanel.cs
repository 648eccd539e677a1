// Stand-in for NGUI's UIPanel, UIScrollView, UIRoot, UIAnchor (Tasharen NGUI): layout state without drawing.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public int depth;
    public Vector2 clipOffset;

    // Size of the area the panel shows: without a clip region here, the screen.
    public Vector2 GetViewSize()
    {
        return new Vector2(Screen.width, Screen.height);
    }
}

public class UIScrollView : MonoBehaviour
{
    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    // Scrolls back to the start of the content.
    public void ResetPosition()
    {
        UIPanel p = panel;
        if (p == null) return;
        Vector2 offset = p.clipOffset;
        transform.localPosition = transform.localPosition + new Vector3(offset.x, offset.y, 0f);
        p.clipOffset = Vector2.zero;
    }
}

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;
}

public class UIAnchor : MonoBehaviour
{
    public Camera uiCamera;
}

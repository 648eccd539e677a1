/*
 * Wraps a window's UIPanel so ShowMask can set its draw depth before showing the window.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMask : UIWindow
{
    private UIPanel m_maskPanel;

    public override void OnCreate()
    {
        base.OnCreate();
        m_maskPanel = mUIObject.GetComponent<UIPanel>();
    }

    public void ShowMask(int depth)
    {
        m_maskPanel.depth = depth;
        ShowWindow();
    }
}

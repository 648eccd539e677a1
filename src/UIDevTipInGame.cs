/*
 * Shows a top-anchored panel on the game camera with six counter labels, one per child
 * Collect1..Collect6. OnCreate finds the labels, OnShow resets every label to "0", and OnUpdate
 * adds nothing beyond the base update.
 */
using UnityEngine.UI;

public class UIDevTipInGame : UIWindow
{
    private UILabel[] m_lbls = new UILabel[6];
    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override void OnCreate()
    {
        base.OnCreate();

        for (int i = 1; i <= 6; i++)
        {
            UnityEngine.Transform tran = GetChildComponent<UnityEngine.Transform>("Collect" + i);
            // Child Collect i fills slot i - 1.
            m_lbls[i - 1] = UIToolkits.FindComponent<UILabel>(tran, "Label");
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        for (int i = 0; i < 6; i++)
        {
            m_lbls[i].text = "0";
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }
}

using UnityEngine;

/// <summary>A number shown by the UILabel beside it; SetNumber and SetSpaceNumber count it to the new value over a
/// time (UIDrawer rolls it), then run OnNumberChangeFinished once; SetNumberRapid shows the new value at once.</summary>
public class NumberDrawer : MonoBehaviour
{
    private UILabel m_label;
    private float m_shown;
    private int m_target;
    private float m_speed;
    private bool m_hasNumber;

    public System.Action OnNumberChangeFinished;

    public UILabel AttachLabel
    {
        get
        {
            if (m_label == null)
                m_label = GetComponent<UILabel>();
            return m_label;
        }
    }

    public void SetNumberRapid(int number)
    {
        m_hasNumber = true;
        m_target = number;
        m_shown = number;
        Draw();
    }

    /// <summary>Counts from the shown number to number in time seconds.</summary>
    public void SetNumber(int number, float time)
    {
        if (m_hasNumber && number == m_target)
            return;
        SetSpaceNumber(m_hasNumber ? Shown : number, number, time);
    }

    /// <summary>Counts from one number to another in time seconds.</summary>
    public void SetSpaceNumber(int from, int to, float time)
    {
        m_hasNumber = true;
        m_shown = from;
        m_target = to;
        m_speed = Mathf.Abs(to - from) / Mathf.Max(time, 0.01f);
        Draw();
        UIDrawer.Singleton.Roll(this);
    }

    public void SetEnable(bool enable)
    {
        AttachLabel.enabled = enable;
    }

    /// <summary>One frame of counting; true once the number is reached.</summary>
    public bool Step(float deltaTime)
    {
        float step = m_speed * deltaTime;
        m_shown = m_shown < m_target ? Mathf.Min(m_shown + step, m_target) : Mathf.Max(m_shown - step, m_target);
        Draw();
        if (m_shown == m_target && OnNumberChangeFinished != null)
        {
            System.Action finished = OnNumberChangeFinished;
            OnNumberChangeFinished = null;
            finished();
        }
        return m_shown == m_target && OnNumberChangeFinished == null;
    }

    private void Draw()
    {
        AttachLabel.text = Shown.ToString();
    }

    private int Shown
    {
        get { return (int)System.Math.Round(m_shown); }
    }
}

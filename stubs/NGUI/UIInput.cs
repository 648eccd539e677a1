// Stand-in for NGUI's UIInput and UIToggle (Tasharen NGUI): text field and check box state with their events.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    // The input whose onSubmit handlers are running.
    public static UIInput current;

    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public bool isSelected;

    [SerializeField] string m_value = "";
    public string value
    {
        get { return m_value; }
        set
        {
            if (value == null) value = "";
            if (m_value == value) return;
            m_value = value;
            current = this;
            EventDelegate.Execute(onChange);
            current = null;
        }
    }

    // What the enter key does: runs the onSubmit handlers (the host's "type" command calls it).
    public void Submit()
    {
        current = this;
        EventDelegate.Execute(onSubmit);
        current = null;
    }
}

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] bool m_value;
    public bool value
    {
        get { return m_value; }
        set { Set(value, true); }
    }

    public void SetWithoutTrigger(bool state) { Set(state, false); }

    void Set(bool state, bool notify)
    {
        if (m_value == state) return;
        m_value = state;
        if (!notify) return;
        current = this;
        EventDelegate.Execute(onChange);
        current = null;
    }
}

// Stand-in for NGUI's UIInput and UIToggle (Tasharen NGUI): text field with its events, and check box state.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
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
            EventDelegate.Execute(onChange);
        }
    }

    // What the enter key does: runs the onSubmit handlers (the host's "type" command calls it).
    public void Submit()
    {
        EventDelegate.Execute(onSubmit);
    }
}

public class UIToggle : MonoBehaviour
{
    [SerializeField] bool m_value;

    public void SetWithoutTrigger(bool state) { m_value = state; }
}

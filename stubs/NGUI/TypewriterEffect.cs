// Stand-in for NGUI's TypewriterEffect (Tasharen NGUI): shows its UILabel's text a few characters at a time.
using System.Collections.Generic;
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
    // The effect whose onFinished handlers are running.
    public static TypewriterEffect current;

    public int charsPerSecond = 20;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    UILabel m_label;
    string m_fullText;
    float m_shown;
    bool m_active;

    // Starts typing the label's current text again from its first character.
    public void ResetToBeginning()
    {
        m_label = GetComponent<UILabel>();
        m_fullText = m_label != null ? m_label.text : "";
        m_shown = 0f;
        m_active = true;
        if (m_label != null) m_label.text = "";
    }

    // Shows the whole text at once and ends the effect.
    void Finish()
    {
        if (!m_active) return;
        m_active = false;
        if (m_label != null) m_label.text = m_fullText;
        current = this;
        EventDelegate.Execute(onFinished);
        current = null;
    }

    void Update()
    {
        if (!m_active) return;
        m_shown += charsPerSecond * Time.deltaTime;
        int n = Mathf.Min((int)m_shown, m_fullText.Length);
        if (n >= m_fullText.Length) { Finish(); return; }
        if (m_label != null) m_label.text = m_fullText.Substring(0, n);
    }
}

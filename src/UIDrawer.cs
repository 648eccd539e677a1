/*
 * Holds the NumberDrawers that are rolling and steps each by the frame time until its Step returns
 * true.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Rolls the NumberDrawers whose numbers are counting up or down, every frame.</summary>
public class UIDrawer
{
    public static UIDrawer Singleton { get; private set; }

    private readonly List<NumberDrawer> m_rolling = new List<NumberDrawer>();

    public UIDrawer()
    {
        Singleton = this;
    }

    public void Roll(NumberDrawer drawer)
    {
        if (!m_rolling.Contains(drawer))
            m_rolling.Add(drawer);
    }

    public void Update()
    {
        // The loop runs backwards so that RemoveAt skips no entry; null entries are dropped too.
        for (int i = m_rolling.Count - 1; i >= 0; i--)
            if (m_rolling[i] == null || m_rolling[i].Step(Time.deltaTime))
                m_rolling.RemoveAt(i);
    }
}

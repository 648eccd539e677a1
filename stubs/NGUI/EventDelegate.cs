// Stand-in for NGUI's EventDelegate (Tasharen NGUI): a callback kept in the List<EventDelegate> of a button, tween or input.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    Callback m_callback;

    public EventDelegate(Callback call) { m_callback = call; }

    public bool Execute()
    {
        if (m_callback == null) return false;
        m_callback();
        return true;
    }

    // Runs each delegate once; a handler may change the list while it runs (as NGUI allows).
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        // No oneShot here; NGUI drops one-shot delegates once run.
        for (int i = 0; i < list.Count; )
        {
            EventDelegate del = list[i];
            if (del == null) { list.RemoveAt(i); continue; }
            del.Execute();
            if (i >= list.Count) break;
            if (list[i] != del) continue;
            ++i;
        }
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        EventDelegate del = new EventDelegate(callback);
        list.Clear();
        list.Add(del);
        return del;
    }
}

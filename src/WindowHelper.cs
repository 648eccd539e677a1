using System;
using System.Collections.Generic;

/// <summary>
/// A window waiting for data from the server shows its turning "Loading" icon; after LoadingTimeOut seconds
/// without an answer the icon goes and the window's time-out callback runs.
/// </summary>
public static class WindowHelper
{
    private const float LoadingTimeOut = 15f;

    class Loading
    {
        public UIWindow window;
        public float startTime;
        public Action timeOut;
    }

    static readonly List<Loading> s_loadings = new List<Loading>();

    public static void LoadingData(UIWindow window, bool loading = true, Action timeOut = null)
    {
        s_loadings.RemoveAll(l => l.window == window);
        window.GetChildComponent<LoadingAnim>("Loading").gameObject.SetActive(loading);
        if (loading)
            s_loadings.Add(new Loading { window = window, startTime = Timer.GetSysTimeSinceStartUp(), timeOut = timeOut });
    }

    public static void Update()
    {
        foreach (Loading l in s_loadings.ToArray())
        {
            if (Timer.GetSysTimeSinceStartUp() - l.startTime < LoadingTimeOut)
                continue;
            LoadingData(l.window, false);
            if (l.timeOut != null)
                l.timeOut();
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates each window once, from its prefab "UIPerfab/&lt;name&gt;" put under an anchor ("&lt;Anchor&gt;Anchor") of the
/// UI camera's root (NGUIRootUI) or of the game camera's root (NGUIRootGameArea), named after the window;
/// finds them again by name or type and updates them every frame.
/// </summary>
public class UIWindowManager
{
    public enum Anchor
    {
        Top,
        Center,
        Bottom,
        BottomLeft,
    }

    public static UIWindowManager Singleton { get; private set; }

    /// <summary>The anchors under the game camera's root, by Anchor.</summary>
    public GameObject[] GameAnchorObject;
    private GameObject[] m_uiAnchorObject;
    private Camera m_gameCamera;
    private Camera m_uiCamera;

    private readonly Dictionary<string, UIWindow> m_windows = new Dictionary<string, UIWindow>();
    private readonly List<UIWindow> m_windowList = new List<UIWindow>();

    public UIWindowManager()
    {
        Singleton = this;
        GameAnchorObject = FindAnchors("NGUIRootGameArea");
        m_uiAnchorObject = FindAnchors("NGUIRootUI");
        m_gameCamera = FindCamera("NGUIRootGameArea/Camera");
        m_uiCamera = FindCamera("NGUIRootUI/CameraUI");
    }

    private static GameObject[] FindAnchors(string rootName)
    {
        Transform root = GameObject.Find(rootName).transform;
        string[] names = System.Enum.GetNames(typeof(Anchor));
        GameObject[] anchors = new GameObject[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            anchors[i] = root.Find(names[i] + "Anchor").gameObject;
        }
        return anchors;
    }

    private static Camera FindCamera(string path)
    {
        GameObject go = GameObject.Find(path);
        return go == null ? null : go.GetComponent<Camera>();
    }

    public Camera GetCamera(UIWindow.WindowCamera windowCamera)
    {
        return windowCamera == UIWindow.WindowCamera.GameCamera ? m_gameCamera : m_uiCamera;
    }

    private GameObject[] GetAnchorObjects(UIWindow.WindowCamera windowCamera)
    {
        return windowCamera == UIWindow.WindowCamera.GameCamera ? GameAnchorObject : m_uiAnchorObject;
    }

    /// <summary>The window of type T, created on first use.</summary>
    public T GetUIWindow<T>() where T : UIWindow, new()
    {
        return CreateWindow<T>();
    }

    /// <summary>The window created under this name, or null.</summary>
    public UIWindow GetUIWindow(string windowName)
    {
        UIWindow window;
        m_windows.TryGetValue(windowName, out window);
        return window;
    }

    public T CreateWindow<T>() where T : UIWindow, new()
    {
        string windowName = typeof(T).Name;
        UIWindow window = GetUIWindow(windowName);
        if (window != null)
            return (T)window;
        T newWindow = new T();
        Create(newWindow, windowName, newWindow.GetDefaultAnchor(), newWindow.GetDefaultCamera());
        return newWindow;
    }

    /// <summary>The window made from the prefab of that name (a T), under the anchor of the game camera
    /// (onGameCamera) or of the UI camera; created once.</summary>
    public T CreateWindow<T>(string prefabName, Anchor anchor, bool onGameCamera, bool keep) where T : UIWindow, new()
    {
        UIWindow window = GetUIWindow(prefabName);
        if (window != null)
            return (T)window;
        T newWindow = new T();
        Create(newWindow, prefabName, anchor, onGameCamera ? UIWindow.WindowCamera.GameCamera : UIWindow.WindowCamera.UICamera);
        return newWindow;
    }

    public UIWindow CreateWindow(string prefabName, Anchor anchor, bool onGameCamera, bool keep)
    {
        return CreateWindow<UIWindow>(prefabName, anchor, onGameCamera, keep);
    }

    private void Create(UIWindow window, string prefabName, Anchor anchor, UIWindow.WindowCamera windowCamera)
    {
        GameObject obj = (GameObject)Object.Instantiate(Resources.Load("UIPerfab/" + prefabName));
        obj.name = prefabName;
        obj.transform.parent = GetAnchorObjects(windowCamera)[(int)anchor].transform;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        obj.SetActive(false);
        window.mUIObject = obj;
        window.prefabName = prefabName;
        window.CurWindowCamera = windowCamera;
        m_windows[prefabName] = window;
        m_windowList.Add(window);
        window.OnCreate();
    }

    public bool IsVisible<T>() where T : UIWindow
    {
        return IsVisible(typeof(T).Name);
    }

    public bool IsVisible(string windowName)
    {
        UIWindow window = GetUIWindow(windowName);
        return window != null && window.Visible;
    }

    public void DestroyWindow(UIWindow window)
    {
        m_windows.Remove(window.prefabName);
        m_windowList.Remove(window);
        Object.Destroy(window.mUIObject);
    }

    /// <summary>Moves the window under the same anchor of the other camera's root.</summary>
    public void MoveWindowToCamera(UIWindow window, UIWindow.WindowCamera windowCamera)
    {
        Transform anchor = window.mUIObject.transform.parent;
        int index = System.Array.IndexOf(GetAnchorObjects(window.CurWindowCamera), anchor.gameObject);
        Vector3 localPosition = window.mUIObject.transform.localPosition;
        window.mUIObject.transform.parent = GetAnchorObjects(windowCamera)[index < 0 ? (int)Anchor.Center : index].transform;
        window.mUIObject.transform.localPosition = localPosition;
        window.CurWindowCamera = windowCamera;
    }

    public void Update()
    {
        foreach (UIWindow window in m_windowList.ToArray())
            window.Update();
    }

    public void OnGUI()
    {
    }
}

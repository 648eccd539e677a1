using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finding a window's parts by name (anywhere under a root), wiring clicks, screen positions and list-item copies.
/// </summary>
public static class UIToolkits
{
    /// <summary>The descendant of root with that name (or path), nearest first; else root.Find(name).</summary>
    public static Transform FindChild(Transform root, string componentName)
    {
        Transform found = Search(root, componentName);
        return found != null ? found : root.Find(componentName);
    }

    private static Transform Search(Transform parent, string childName)
    {
        for (int i = 0; i < parent.childCount; i++)
            if (parent.GetChild(i).name == childName)
                return parent.GetChild(i);
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform found = Search(parent.GetChild(i), childName);
            if (found != null)
                return found;
        }
        return null;
    }

    public static T FindComponent<T>(this Transform root, string componentName) where T : Component
    {
        Transform child = FindChild(root, componentName);
        return child == null ? null : child.GetComponent<T>();
    }

    /// <summary>The T on root or under it.</summary>
    public static T FindComponent<T>(this Transform root) where T : Component
    {
        T found = root.GetComponentInChildren<T>(true);
        return found != null ? found : root.GetComponent<T>();
    }

    /// <summary>Adds every T on root and under it to list.</summary>
    public static void FindComponents<T>(this Transform root, List<T> list) where T : Component
    {
        list.AddRange(root.GetComponentsInChildren<T>(true));
    }

    /// <summary>Adds the T of every object named componentName under root to list.</summary>
    public static void FindComponents<T>(this Transform root, string componentName, List<T> list) where T : Component
    {
        foreach (T component in root.GetComponentsInChildren<T>(true))
            if (component.name == componentName)
                list.Add(component);
    }

    /// <summary>A click on the object calls callback: through its UIButton (UIButton.current is the button meanwhile),
    /// or, for an object without one, through its UIEventListener.</summary>
    public static bool AddChildComponentMouseClick(this GameObject go, EventDelegate.Callback callback)
    {
        UIButton button = go.GetComponent<UIButton>();
        if (button != null)
            EventDelegate.Set(button.onClick, callback);
        else
            UIEventListener.Get(go).onClick = delegate { callback(); };
        return true;
    }

    public static bool AddChildComponentMouseClick(this Transform root, string componentName, EventDelegate.Callback callback)
    {
        Transform child = FindChild(root, componentName);
        return child != null && AddChildComponentMouseClick(child.gameObject, callback);
    }

    public static Vector2 GetUIObjectScreenPos(Transform trans, Camera camera)
    {
        return camera.WorldToScreenPoint(trans.position);
    }

    /// <summary>A copy of the object beside it (same parent, place and scale): a new item of a list.</summary>
    public static GameObject Instantiate(this GameObject original)
    {
        GameObject copy = Object.Instantiate(original);
        copy.transform.parent = original.transform.parent;
        copy.transform.localPosition = original.transform.localPosition;
        copy.transform.localRotation = original.transform.localRotation;
        copy.transform.localScale = original.transform.localScale;
        return copy;
    }
}

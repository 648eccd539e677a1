/*
 * Extension shorthands over transforms and NGUI event lists. Each position or scale setter reads
 * the local vector, swaps in one coordinate and assigns a new Vector3, because Vector3 is a struct
 * and editing the copy returned by the property would leave the transform unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Shorthands: a part's component by name, one coordinate of the local position or scale, the one callback of
/// an NGUI event list.</summary>
public static class UI_Extensions
{
    /// <summary>
    /// The match rules are those of UIToolkits.FindComponent; UIWindow.GetChildComponent reaches
    /// the same lookup through mUIObject.transform.
    /// </summary>
    public static T FindChild<T>(this Transform root, string childName) where T : Component
    {
        return UIToolkits.FindComponent<T>(root, childName);
    }

    public static void LocalPositionX(this Component component, float x)
    {
        Vector3 p = component.transform.localPosition;
        component.transform.localPosition = new Vector3(x, p.y, p.z);
    }

    public static void LocalPositionY(this Component component, float y)
    {
        Vector3 p = component.transform.localPosition;
        component.transform.localPosition = new Vector3(p.x, y, p.z);
    }

    public static void LocalPositionZ(this Component component, float z)
    {
        Vector3 p = component.transform.localPosition;
        component.transform.localPosition = new Vector3(p.x, p.y, z);
    }

    /// <summary>
    /// The GameObject forms hand go.transform to the Component overloads above, since a Transform
    /// is itself a Component.
    /// </summary>
    public static void LocalPositionX(this GameObject go, float x)
    {
        go.transform.LocalPositionX(x);
    }

    public static void LocalPositionY(this GameObject go, float y)
    {
        go.transform.LocalPositionY(y);
    }

    public static void LocalScaleX(this Component component, float x)
    {
        Vector3 s = component.transform.localScale;
        component.transform.localScale = new Vector3(x, s.y, s.z);
    }

    /// <summary>Makes callback the list's only delegate (EventDelegate.Set).</summary>
    public static EventDelegate Set(this List<EventDelegate> list, EventDelegate.Callback callback)
    {
        return EventDelegate.Set(list, callback);
    }
}

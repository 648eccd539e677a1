// Stand-in for NGUI's NGUITools (Tasharen NGUI): the helpers the game calls.
using UnityEngine;

public static class NGUITools
{
    public static void DestroyChildren(this Transform t)
    {
        // Children leave at once (childCount is 0 after the call); Destroy removes them at the frame's end.
        while (t.childCount != 0)
        {
            Transform child = t.GetChild(0);
            child.parent = null;
            Object.Destroy(child.gameObject);
        }
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    public static bool GetActive(GameObject go)
    {
        return go != null && go.activeInHierarchy;
    }

    // Instantiates prefab (or a new empty object) under parent, keeping its local transform.
    public static GameObject AddChild(GameObject parent, GameObject prefab = null)
    {
        GameObject go = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
        if (parent != null)
        {
            go.transform.parent = parent.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
        }
        return go;
    }
}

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

}

using UnityEngine;

/// <summary>
/// A MonoBehaviour with one instance: Instance finds the GameObject named after T or creates it, and holds a T on it.
/// </summary>
public class MBSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T s_instance;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = GameObject.Find(typeof(T).Name);
                if (go == null)
                {
                    go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                }
                s_instance = go.GetComponent<T>();
                if (s_instance == null)
                    s_instance = go.AddComponent<T>();
            }
            return s_instance;
        }
    }
}

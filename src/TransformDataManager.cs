using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data attached to map objects (e.g. the friend shown by a head on the map), looked up by their Transform.
/// </summary>
public class TransformDataManager
{
    static TransformDataManager s_instance;
    Dictionary<Transform, object> m_datas = new Dictionary<Transform, object>();

    public static TransformDataManager Instance
    {
        get { return s_instance ?? (s_instance = new TransformDataManager()); }
    }

    /// <summary>The data set on trans, or default when it has none of type T.</summary>
    public T GetTransData<T>(Transform trans)
    {
        object data;
        if (trans != null && m_datas.TryGetValue(trans, out data) && data is T)
            return (T)data;
        return default(T);
    }

    public void SetTransData(Transform trans, object data)
    {
        m_datas[trans] = data;
    }
}

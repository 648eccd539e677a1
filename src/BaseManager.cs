/*
 * Keeps a static registry holding one manager per concrete type, so that ReloadAll can call Reload
 * on each of them.
 */
using System.Collections.Generic;

public abstract class BaseManager
{
	public BaseManager()
	{
		// Only the first instance of each type is registered; later instances of the same type are
		// not added.
		if (!m_managers.Exists((p) => p.GetType() == this.GetType()))
		{
			m_managers.Add(this);
		}
	}

	public abstract void Reload();
	static List<BaseManager> m_managers = new List<BaseManager>();
	public static void ReloadAll()
	{
		for (int i = 0; i < m_managers.Count; i++)
		{
			m_managers[i].Reload();
		}
	}
}

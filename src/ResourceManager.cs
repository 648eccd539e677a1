using UnityEngine;

/// <summary>
/// Loads the game's resources; the data files are text assets under Resources.
/// </summary>
public class ResourceManager
{
    public static ResourceManager Singleton { get; private set; }

    public ResourceManager()
    {
        Singleton = this;
    }

    /// <summary>The text of Resources/name, or string.Empty when there is no such file.</summary>
    public string LoadTextFile(string name)
    {
        TextAsset asset = Resources.Load<TextAsset>(name);
        return asset == null ? string.Empty : asset.text;
    }

    /// <summary>Called each fixed frame; every load is synchronous, so nothing is pending.</summary>
    public void Update()
    {
    }
}

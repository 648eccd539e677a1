using UnityEngine;

/// <summary>A sprite of an atlas drawn on a 3D mesh (the map's points, heads and reward boards).</summary>
public class MeshAtlas : MonoBehaviour
{
    public string spriteName;
}

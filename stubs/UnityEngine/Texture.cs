// Stand-in for UnityEngine.Texture, FilterMode and TextureWrapMode (Unity engine): an image's size and sampling settings.
namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    /// <summary>
    /// Has no filterMode or wrapMode, unlike Unity's Texture.
    /// </summary>
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
}

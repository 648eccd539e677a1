// Stand-in for UnityEngine.KeyCode (Unity engine): the key codes in use, with Unity's values.
namespace UnityEngine
{
    public enum KeyCode { Escape = 27, Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6 }
}

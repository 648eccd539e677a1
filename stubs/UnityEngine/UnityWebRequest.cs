// Stand-in for UnityEngine.Networking (Unity engine): LoginState imports the namespace but uses none of its names; UnityWebRequest keeps it present.
namespace UnityEngine.Networking
{
    /// <summary>
    /// Empty, unlike Unity's, which has url, method and SendWebRequest.
    /// </summary>
    public class UnityWebRequest { }
}

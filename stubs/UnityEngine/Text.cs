// Stand-in for UnityEngine.UI (Unity's uGUI): ten game files import the namespace but use none of its names; Text keeps the namespace present.
namespace UnityEngine.UI
{
    /// <summary>
    /// Empty, unlike uGUI's Text, which has text, font and more.
    /// </summary>
    public class Text : Behaviour { }
}

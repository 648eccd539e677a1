// Stand-in for UnityEngine.Event and EventType (Unity engine): the IMGUI event; EngineLoop sends OnGUI with a Repaint event.
namespace UnityEngine
{
    public enum EventType { Repaint = 7 }

    public sealed class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
    }
}

// Stand-in for EasyTouch (HedgehogTeam.EasyTouch.EasyTouch, Gesture): gesture events that come only from the host,
// which calls RaiseSimpleTap/RaiseSwipeStart/RaiseSwipe/RaiseSwipeEnd with the gesture it made from its commands.
using System;
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    public class Gesture
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public GameObject pickedObject;
    }

    public class EasyTouch
    {
        public static event Action<Gesture> On_SimpleTap;
        public static event Action<Gesture> On_SwipeStart;
        public static event Action<Gesture> On_Swipe;
        public static event Action<Gesture> On_SwipeEnd;

        public static void RaiseSimpleTap(Gesture g) { if (On_SimpleTap != null) On_SimpleTap(g); }

        public static void RaiseSwipeStart(Gesture g) { if (On_SwipeStart != null) On_SwipeStart(g); }

        public static void RaiseSwipe(Gesture g) { if (On_Swipe != null) On_Swipe(g); }

        public static void RaiseSwipeEnd(Gesture g) { if (On_SwipeEnd != null) On_SwipeEnd(g); }
    }
}

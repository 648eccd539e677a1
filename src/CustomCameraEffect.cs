/*
 * Pairs a camera effect component with its start and end-state start times.
 */
using UnityEngine;

class CustomCameraEffect{
    public MonoBehaviour effect;
    public float startTime;
    public float endStateStartTime;
}

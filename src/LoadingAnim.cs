/*
 * Turns the loading icon one full turn per second, driven by game time.
 */
using UnityEngine;

/// <summary>The turning loading icon.</summary>
public class LoadingAnim : MonoBehaviour
{
    private const float DegreesPerSecond = 360f;

    void Update()
    {
        // The angle is set from elapsed time rather than added each frame, so it never drifts.
        transform.localRotation = Quaternion.Euler(0f, 0f, -DegreesPerSecond * Time.time);
    }
}

using UnityEngine;

/// <summary>
/// Plays the tweens of its object and its children from the start each time it is enabled (UIGameHead's "+1 step"
/// button effects), and disables itself when they have finished.
/// </summary>
public class ReplayTweener : MonoBehaviour
{
    void OnEnable()
    {
        foreach (UITweener t in GetComponentsInChildren<UITweener>(true))
        {
            t.direction = AnimationOrTween.Direction.Forward;
            t.ResetToBeginning();
            t.PlayForward();
        }
    }

    void Update()
    {
        foreach (UITweener t in GetComponentsInChildren<UITweener>(true))
        {
            if (t.enabled)
            {
                return;
            }
        }
        enabled = false;
    }
}

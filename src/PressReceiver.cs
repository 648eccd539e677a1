using UnityEngine;

/// <summary>
/// Calls OnPressFunc when the player presses the screen while its object is shown (UIStory's dialog: a press anywhere
/// goes on to the next line). Reads the touch from Input as the board does.
/// </summary>
public class PressReceiver : MonoBehaviour
{
    public System.Action OnPressFunc;

    void Update()
    {
        if (Input.GetMouseButtonDown(0) && OnPressFunc != null)
        {
            OnPressFunc();
        }
    }
}

using UnityEngine;

/// <summary>
/// Shows a count-down of seconds in the UILabel of its object.
/// </summary>
public class TimeNumber : MonoBehaviour
{
    public void SetSecond(int second)
    {
        GetComponent<UILabel>().text = StringHelper.GetTimeCountDownString(second);
    }
}

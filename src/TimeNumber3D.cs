using UnityEngine;

/// <summary>
/// The map's count-down of a riddle box being opened, shown in the label of its object.
/// </summary>
public class TimeNumber3D : MonoBehaviour
{
    public void SetSecond(int second)
    {
        GetComponent<UILabel>().text = StringHelper.GetTimeCountDownString(second);
    }
}

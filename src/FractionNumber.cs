using UnityEngine;

/// <summary>
/// Shows "got/total" (e.g. stars of a riddle) in the UILabel of its object.
/// </summary>
public class FractionNumber : MonoBehaviour
{
    public void SetNumber(int number, int total)
    {
        GetComponent<UILabel>().text = number + "/" + total;
    }
}

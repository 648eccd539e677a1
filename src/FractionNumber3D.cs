using UnityEngine;

/// <summary>
/// The map's "got/total" (stars needed to open a riddle), shown in the label of its object.
/// </summary>
public class FractionNumber3D : MonoBehaviour
{
    public void SetNumber(int number, int total)
    {
        GetComponent<UILabel>().text = number + "/" + total;
    }
}

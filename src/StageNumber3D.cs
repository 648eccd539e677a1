using UnityEngine;

/// <summary>
/// The number of a stage on the map, shown in the label of its object.
/// </summary>
public class StageNumber3D : MonoBehaviour
{
    /// <summary>
    /// Needs a UILabel on this object, or setting the text throws.
    /// </summary>
    public void SetStageNumber(int stageNum)
    {
        GetComponent<UILabel>().text = stageNum.ToString();
    }
}

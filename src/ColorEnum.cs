/// <summary>
/// The label color roles LabelColor sets per skin.
/// </summary>
public enum ColorEnum
{
    /// <summary>
    /// The numeric values follow this order, so reordering changes them.
    /// </summary>
    BaseColor,
    MainBtn,
    BoardText,
    BoardText2,
}

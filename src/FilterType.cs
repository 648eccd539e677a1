/// <summary>
/// The challenge room list filter: recommended rooms or rooms of one star area.
/// </summary>
public enum FilterType
{
    Recomanded,
    Star1,
    Star2,
    Star3,
}

/// <summary>
/// Who a cloud bucket belongs to: the whole application, a group, or the logged-in user.
/// </summary>
public enum BucketScope
{
    /// <summary>
    /// The numeric values follow this order, so reordering changes them.
    /// </summary>
    Application,
    Group,
    User,
}

/// <summary>
/// When a stage's dialog (UIDialog) is told.
/// </summary>
public enum DialogTriggerPos
{
    StageStart,
}

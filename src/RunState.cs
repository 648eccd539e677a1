/// <summary>
/// What the runner in UIPassOthers shows after a challenge stage.
/// </summary>
public enum RunState
{
    Passing,
    FailedRunning,
}

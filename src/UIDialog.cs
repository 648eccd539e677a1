using System;

/// <summary>
/// The story dialog of a stage, told when the stage starts (DialogTriggerPos); no stage has one, so the game goes on.
/// </summary>
public class UIDialog : UIWindow
{
    public void TriggerDialog(int stage, DialogTriggerPos pos, Action onEnd)
    {
        onEnd();
    }
}

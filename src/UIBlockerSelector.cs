using UnityEngine;

/// <summary>
/// The map's areas: each reached one can be picked, and the map goes to the player's furthest stage in it.
/// </summary>
public class UIBlockerSelector : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CloseBtn", () => mCurGameState.ClosePopUpWindow());
        for (int i = 0; i < CapsConfig.MapAreaEndStageArray.Length; i++)
        {
            int area = i;
            AddChildComponentMouseClick("Area" + (i + 1), () => OnAreaClick(area));
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        for (int i = 0; i < CapsConfig.MapAreaEndStageArray.Length; i++)
            GetChildComponent<UIButton>("Area" + (i + 1)).isEnabled = AreaStartStage(i) <= LocalUser.Current.StageAvailableCount;
    }

    static int AreaStartStage(int area)
    {
        return area == 0 ? 1 : CapsConfig.MapAreaEndStageArray[area - 1] + 1;
    }

    void OnAreaClick(int area)
    {
        mCurGameState.ClosePopUpWindow();
        MapController.Instance.MoveToStage(Mathf.Min(LocalUser.Current.StageAvailableCount, CapsConfig.MapAreaEndStageArray[area]));
    }
}

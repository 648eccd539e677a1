/// <summary>
/// One step of the first-time guide (a row of Ftue.txt): what it says and points at, and what starts it: the show
/// (WindowEvent 0) or hide (1) of the popup Window, or, without a window, the map arriving at its stage.
/// </summary>
public class FtueItem
{
    /// <summary>The row's index in Ftue.txt.</summary>
    public int Id;
    public int Stage;
    public FtueType ftueType;
    public string Window = string.Empty;
    public int WindowEvent;
    public string Img;
    public string Content;
    /// <summary>Name of the object the guide's hand points at ("" for none).</summary>
    public string Target = string.Empty;
    /// <summary>After this step the map opens the player's stage.</summary>
    public bool camMoveBackOpenStage;
}

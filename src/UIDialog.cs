using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The story dialog of a stage (StageDialog.txt: Stage, DialogTriggerPos, Img, text key a line), told line by line
/// (NextBtn) the first times the stage is played, before the game goes on.
/// </summary>
public class UIDialog : UIWindow
{
    class DialogLine
    {
        public int Stage;
        public DialogTriggerPos Pos;
        public string Img;
        public string Content;
    }

    static List<DialogLine> s_lines;

    List<DialogLine> m_showing = new List<DialogLine>();
    Action m_onEnd;
    UILabel m_dialogLabel;
    UISprite m_headImg;

    public override void OnCreate()
    {
        base.OnCreate();
        m_dialogLabel = GetChildComponent<UILabel>("DialogLabel");
        m_headImg = GetChildComponent<UISprite>("HeadImg");
        AddChildComponentMouseClick("NextBtn", ShowNextLine);
    }

    /// <summary>Tells the stage's dialog for pos, if any and the stage is not finished yet; then onEnd runs.</summary>
    public void TriggerDialog(int stage, DialogTriggerPos pos, Action onEnd)
    {
        if (s_lines == null)
        {
            s_lines = new List<DialogLine>();
            CapsConfig.LoadConfigFile("StageDialog", (values) => s_lines.Add(new DialogLine
            {
                Stage = values[0].ToInt(),
                Pos = (DialogTriggerPos)Enum.Parse(typeof(DialogTriggerPos), values[1]),
                Img = values[2],
                Content = Localization.Get(values[3]),
            }));
        }
        m_onEnd = onEnd;
        m_showing = stage > LocalUser.Current.FinishedStageCount ? s_lines.FindAll(p => p.Stage == stage && p.Pos == pos) : new List<DialogLine>();
        if (m_showing.Count == 0)
        {
            End();
            return;
        }
        ShowNextLine();
        ShowWindow();
    }

    void ShowNextLine()
    {
        if (m_showing.Count == 0)
        {
            HideWindow(true);
            End();
            return;
        }
        m_dialogLabel.text = m_showing[0].Content;
        m_headImg.spriteName = m_showing[0].Img;
        m_showing.RemoveAt(0);
    }

    void End()
    {
        Action onEnd = m_onEnd;
        m_onEnd = null;
        if (onEnd != null)
            onEnd();
    }
}

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The first-time guide of the stages (Ftue.txt): LoadStageFtue picks the guide of the current stage (CurrentFtue),
/// whose steps UIFTUENew shows as their windows open or the map arrives. A step is done once shown (DB "FtueStep" + id),
/// a guide once all its steps are (DB "FtueFinished" + type = the last stage whose guide is done); neither comes back.
/// The steps' texts are read in the current language (read again when it changes: IsNeedReload).
/// </summary>
public class FtueManager
{
    /// <summary>The guide of one stage.</summary>
    public class StageFtue
    {
        public int Stage;
        public FtueType ftueType;
        public List<FtueItem> Items = new List<FtueItem>();

        /// <summary>The steps that start when the map arrives at the stage.</summary>
        public List<FtueItem> GetArrivedFtue()
        {
            return Items.Where(p => p.Window == string.Empty).ToList();
        }

        /// <summary>The steps that start when the popup opens (windowEvent 0) or closes (1).</summary>
        public List<FtueItem> GetWindowFtue(string prefabName, int windowEvent)
        {
            return Items.Where(p => p.Window == prefabName && p.WindowEvent == windowEvent).ToList();
        }

        public bool HasPopWindowFtue(string prefabName)
        {
            return GetWindowFtue(prefabName, 0).Count > 0;
        }
    }

    static FtueManager s_instance;

    List<FtueItem> m_items;
    string m_language;

    public static FtueManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new FtueManager();
                s_instance.InitFtue();
            }
            return s_instance;
        }
    }

    public StageFtue CurrentFtue { get; private set; }

    /// <summary>The language changed since the steps were read.</summary>
    public static bool IsNeedReload()
    {
        return s_instance != null && s_instance.m_language != Localization.language;
    }

    public static bool IsLoadingFinished()
    {
        return Instance.m_items != null;
    }

    /// <summary>Reads the guide's steps.</summary>
    public void InitFtue()
    {
        m_items = new List<FtueItem>();
        m_language = Localization.language;
        CapsConfig.LoadConfigFile("Ftue", (values) =>
        {
            m_items.Add(new FtueItem
            {
                Id = m_items.Count,
                Stage = values[0].ToInt(),
                ftueType = (FtueType)System.Enum.Parse(typeof(FtueType), values[1]),
                Window = values[2] == "-" ? string.Empty : values[2],
                WindowEvent = values[3].ToInt(),
                Img = values[4],
                Content = Localization.Get(values[5]),
                Target = values[6] == "-" ? string.Empty : values[6],
                camMoveBackOpenStage = values[7] == "1",
            });
        });
    }

    public bool HasFtue()
    {
        return CurrentFtue != null;
    }

    /// <summary>Picks the guide of the stage being played (Game) or reached on the map (Map), if not done yet.</summary>
    public void LoadStageFtue(FtueType type)
    {
        CurrentFtue = null;
        int stage = type == FtueType.Map ? LocalUser.Current.StageAvailableCount : GlobalVars.CurStageNum;
        if (!GlobalVars.UseFTUE || stage <= GetFtueFinishedStage(type))
            return;
        var items = m_items.Where(p => p.Stage == stage && (p.ftueType == type || p.ftueType == FtueType.Common)
            && DB.GetInt("FtueStep" + p.Id) == 0).ToList();
        if (items.Count > 0)
            CurrentFtue = new StageFtue { Stage = stage, ftueType = items[0].ftueType, Items = items };
    }

    /// <summary>The steps were shown: they are done; with the last one the guide is finished.</summary>
    public void FinishedItems(List<FtueItem> items)
    {
        if (CurrentFtue == null)
            return;
        foreach (FtueItem item in items)
            DB.SetInt("FtueStep" + item.Id, 1);
        CurrentFtue.Items.RemoveAll(items.Contains);
        DB.Save();
        if (CurrentFtue.Items.Count == 0)
            FinishedFtue();
    }

    public void FinishedFtue()
    {
        if (CurrentFtue == null)
            return;
        FtueType type = CurrentFtue.ftueType == FtueType.Common ? FtueType.Game : CurrentFtue.ftueType;
        SetFtueFinishedStage(type, CurrentFtue.Stage);
        if (type == FtueType.Game && CurrentFtue.Stage > LocalUser.Current.StageFTUEFinished)
        {
            LocalUser.Current.StageFTUEFinished = CurrentFtue.Stage;
            DB.SetInt("StageFTUEFinished", CurrentFtue.Stage);
        }
        CurrentFtue = null;
    }

    public void SetFtueFinishedStage(FtueType type, int stage)
    {
        if (stage > GetFtueFinishedStage(type))
        {
            DB.SetInt("FtueFinished" + type, stage);
            DB.Save();
        }
    }

    int GetFtueFinishedStage(FtueType type)
    {
        return DB.GetInt("FtueFinished" + (type == FtueType.Common ? FtueType.Game : type));
    }

    /// <summary>Drops the current guide (the player's progress came from the server).</summary>
    public void ClearFtue()
    {
        CurrentFtue = null;
    }

    /// <summary>Puts the guide window over the UI (true) or over the game board (false).</summary>
    public void ChangeUIParent(bool toUI)
    {
        UIFTUENew window = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
        UIWindow.WindowCamera camera = toUI ? UIWindow.WindowCamera.UICamera : UIWindow.WindowCamera.GameCamera;
        if (window.CurWindowCamera != camera)
            UIWindowManager.Singleton.MoveWindowToCamera(window, camera);
    }
}

using System;
using UnityEngine;

/// <summary>
/// A stage as its file in Resources/Stages describes it: board size, colours, step limit, the collect targets,
/// the star scores and time bombs. Map stage n is Stages/n.txt (challenge stages are numbered from 1001),
/// riddle sub-level id is Stages/Riddle&lt;id&gt;.txt. One "Key values" line a field, '#' starts a comment:
///   Size 8 8 / Colors 5 / Steps 20 / Target Red 12 Blue 12 / Stars 1000 2500 4000 / TimeBomb 2 10
/// GameLogic plays a copy (CopyForPlay) whose StepLimit counts the steps left and CollectCount what was collected.
/// </summary>
public class StageData
{
    public int LoadedStageNum;
    public int Width = 9;
    public int Height = 9;
    public int ColorCount = 5;
    public int StepLimit = 20;
    /// <summary>Score for one, two and three stars; reaching the first is the target of a stage without collect targets.</summary>
    public int[] StarScore = { 1000, 2000, 3000 };
    public TBlockColor[] CollectColors = new TBlockColor[4];
    public int[] CollectCount = new int[4];
    /// <summary>Collect-target slots that count special blocks; plain stage files have none.</summary>
    public int[] CollectSpecial = new int[4];
    public int TimeBombCount;
    public int TimeBombStep;

    public static StageData CreateStageData()
    {
        return new StageData();
    }

    public void LoadCurrentStage()
    {
        LoadStageData(GlobalVars.CurStageNum);
    }

    public void LoadCurrentRiddleStage()
    {
        Load("Stages/Riddle" + RiddleManager.Singleton.GetCurrentRiddleId());
        LoadedStageNum = -1;
    }

    public void LoadStageData(int stageNum, bool log = true)
    {
        if (log)
        {
            Debug.Log("Load stage " + stageNum);
        }
        Load("Stages/" + stageNum);
        LoadedStageNum = stageNum;
    }

    void Load(string path)
    {
        foreach (string line in ResourceManager.Singleton.LoadTextFile(path).Split('\n'))
        {
            string[] v = line.Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            if (v.Length < 2 || v[0].StartsWith("#"))
            {
                continue;
            }
            switch (v[0])
            {
                case "Size": Width = int.Parse(v[1]); Height = int.Parse(v[2]); break;
                case "Colors": ColorCount = int.Parse(v[1]); break;
                case "Steps": StepLimit = int.Parse(v[1]); break;
                case "Stars": for (int i = 0; i < 3; i++) StarScore[i] = int.Parse(v[i + 1]); break;
                case "TimeBomb": TimeBombCount = int.Parse(v[1]); TimeBombStep = int.Parse(v[2]); break;
                case "Target":
                    for (int i = 0; i < 4 && 2 * i + 2 < v.Length; i++)
                    {
                        CollectColors[i] = (TBlockColor)Enum.Parse(typeof(TBlockColor), v[2 * i + 1]);
                        CollectCount[i] = int.Parse(v[2 * i + 2]);
                    }
                    break;
            }
        }
    }

    /// <summary>The copy a game plays: the same stage with nothing collected yet.</summary>
    public StageData CopyForPlay()
    {
        StageData d = (StageData)MemberwiseClone();
        d.StarScore = (int[])StarScore.Clone();
        d.CollectColors = (TBlockColor[])CollectColors.Clone();
        d.CollectCount = new int[4];
        d.CollectSpecial = new int[4];
        return d;
    }
}

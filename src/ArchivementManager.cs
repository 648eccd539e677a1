/*
 * Tracks achievements. InitArchivement parses the tab- or space-separated Archivement table into
 * ArchivementList and an id-keyed dictionary, and stores a default record string under the DB key
 * ArchivementData when that key is absent; LoadLocalSave then applies the stored records and
 * builds the colour lookup and the per-stage block counters. RefreshArchivement copies player
 * statistics into each achievement's getNum and moves Collecting to CanGetReward once the current
 * target is met; GetArchivementReward pays that tier, advances progress and saves. LoadServerData
 * merges a remote record string, keeping the further progress. Records have the form
 * id,progress,getNum,state and are joined by slashes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using System.Text;


public class ArchivementManager : BaseManager
{
    /// <summary>
    /// Recomputed at the end of every RefreshArchivement pass as the number of entries in
    /// ArchivementList whose state is CanGetReward.
    /// </summary>
    public int CanGetRewardAchivementCount;
    /// <summary>
    /// Per-stage block counters indexed by colour minus one; LoadLocalSave fills it with 47 zeros,
    /// so it is empty until that has run.
    /// </summary>
    public List<int> m_eatBlocksInStage = new List<int>();
    public ArchivementManager()
    {
        // A second construction while Instance is set throws, which is why Reload clears Instance
        // before building a new manager.
        if (Instance == null)
        {
            Instance = this;
            InitArchivement();
        }
        else
        {
            throw new Exception();
        }
    }

    /// <summary>
    /// Works only through the static Instance and never reads this object's fields, so it has the
    /// same effect whichever instance calls it.
    /// </summary>
    public override void Reload()
    {
        Instance = null;
        new ArchivementManager();
    }

    public static ArchivementManager Instance { get; set; }
    /// <summary>
    /// Set only in the last continuation of InitArchivement, after LoadLocalSave has filled the
    /// dictionaries.
    /// </summary>
    public static bool isInitFinished = false;
    public List<ArchivementData> ArchivementList = new List<ArchivementData>();
    /// <summary>
    /// Keyed by the int value of the id; offline mode leaves four ids out, and GetArchivementById
    /// throws KeyNotFoundException for any id that is absent.
    /// </summary>
    private Dictionary<int, ArchivementData> m_archivement = new Dictionary<int, ArchivementData>();
    /// <summary>
    /// Keyed by the int colour, one entry per achievement whose Color is not None; it is filled in
    /// LoadLocalSave.
    /// </summary>
    private Dictionary<int, ArchivementData> m_colorToArchivement = new Dictionary<int, ArchivementData>();

    /// <summary>
    /// Set whenever RefreshArchivement promotes an achievement; Update writes the records once the
    /// map screen is active and then clears the flag.
    /// </summary>
    private bool m_needUploadData = false;

    /// <summary>
    /// Zeroes the counters in place and keeps all 47 slots, so AddEatBlock can keep indexing them.
    /// </summary>
    public void ClearStageRecord()
    {
        for (int i = 0; i < m_eatBlocksInStage.Count; i++)
        {
            m_eatBlocksInStage[i] = 0;
        }
    }

    /// <summary>
    /// Valid colours are 1 to 47 because the counter list has 47 slots; for example, colour 3
    /// updates slot 2. The per-stage mission gets the running stage total, while the cumulative
    /// mission, statistics and activity receive only this call's count.
    /// </summary>
    public void AddEatBlock(TBlockColor color, int count = 1)
    {
        // Colour values start at 1, so slot 0 belongs to colour 1; this offset matches the i + 1
        // mapping in RefreshArchivement.
        int index = (int)color - 1;
        m_eatBlocksInStage[index] += count;
        MissionManager.Instance.InvokeMissionCumulative(MissionManager.MissionCase.CollectColors, count, (int)color);
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            MissionManager.Instance.InvokeMissionOnce(MissionManager.MissionCase.CollectColorsInStage, m_eatBlocksInStage[index], GlobalVars.CurStageNum, (int)color);
        LocalUser.Current.GameStatistics.AddEatBlock(color, count);
        if (ActivityManager.Singleton != null)
            ActivityManager.Singleton.AddEatBlock(color, count);
    }

    public void InitArchivement()
    {
        string localArchivementStr = null;
        // The table text is read synchronously, so the first async delegate only parses it.
        string archivementContent = ResourceManager.Singleton.LoadTextFile("Archivement");
        // The continuation reads localArchivementStr, which the first delegate assigns, so it
        // depends on RunAsync running the continuation after the work delegate.
        BaseApplication.BaseSingleton.RunAsync(() =>
        {
            localArchivementStr = LoadLocalArchivementString(archivementContent);
        }, () =>
        {
            // On first run no record exists yet, so the defaults produced by parsing (progress 0,
            // getNum 0, state Collecting) become the stored record that is read back just below.
            if (!DB.HasKey("ArchivementData"))
            {
                DB.SetString("ArchivementData", localArchivementStr);
            }

            string archivementStr = DB.GetString("ArchivementData");

            BaseApplication.BaseSingleton.RunAsync(() =>
            {
                // LoadLocalSave needs ArchivementList and m_archivement, which the parse step
                // above has already filled.
                LoadLocalSave(archivementStr);
            }, () =>
            {
                isInitFinished = true;
            });
        });
    }

	/// <summary>
	/// Besides returning the default record string, this fills ArchivementList and m_archivement,
	/// so it must run once per manager; a repeated id makes Dictionary.Add throw. Column 0 of each
	/// row is never read, and columns 1 to 8 hold id, targets, progress flag, rewards, image, type,
	/// order and colour, so each used row needs at least nine fields.
	/// </summary>
	public string LoadLocalArchivementString(string archivementContent)
	{
		using (StringReader arhivementReader = new StringReader(archivementContent))
		{
			string curLine = arhivementReader.ReadLine();
			string localStr = string.Empty;
			while (curLine != null)
			{
				// Any line that contains two slashes anywhere is skipped as a comment, not only
				// lines that start with them.
				if (curLine.Contains("//"))
				{
					curLine = arhivementReader.ReadLine();
					continue;
				}
				if (string.IsNullOrEmpty(curLine))
				{
					curLine = arhivementReader.ReadLine();
					continue;
				}
				// Tabs and spaces both separate columns, and runs of them collapse because empty
				// entries are removed. A line of only whitespace passes the empty check above but
				// splits into zero fields, so the length test skips it.
				string[] rawValues = curLine.Split(new string[] { "\t", " " }, System.StringSplitOptions.RemoveEmptyEntries);

				if (rawValues.Length > 0)
				{
					ArchivementData data = new ArchivementData();
					data.id = (ArchivementIDEnum)rawValues[1].ToInt();
					// In offline mode these four achievements are left out of both the list and
					// the dictionary, so nothing ever refers to them.
					if (GameEnviroment.Instance.OffLineMode && (data.id == ArchivementIDEnum.StartChallengeCount
						|| data.id == ArchivementIDEnum.PassChallengeCount || data.id == ArchivementIDEnum.SentimentCount 
						|| data.id == ArchivementIDEnum.PetTotalLevelUp))
					{
						curLine = arhivementReader.ReadLine();
						continue;
					}
					// Targets are comma-separated thresholds, one per tier; for example,
					// "10,50,100" gives [10, 50, 100], and currentProgress indexes into this list.
					data.targets = rawValues[2].Split(',').Select(p => p.ToInt()).ToList();
					data.showProgress = rawValues[3].ToInt() == 1;
					data.rewards = CapsConfig.TranslateStrToRewards(rawValues[4]);
					data.targetImg = rawValues[5];
					data.type = (ArchivementType)rawValues[6].ToInt();
					data.order = rawValues[7].ToInt();
					data.Color = (TBlockColor)rawValues[8].ToInt();
					ArchivementList.Add(data);
					m_archivement.Add((int)data.id, data);

					if (localStr.Length > 0)
					{
						localStr += "/";
					}
					// The default record uses the same id,progress,getNum,state format that Save
					// writes and LoadLocalSave parses.
					localStr += string.Format("{0},{1},{2},{3}", ((int)data.id).ToString(), data.currentProgress, data.getNum, ((int)data.state).ToString());
				}
				curLine = arhivementReader.ReadLine();
			}
			return localStr;
		}
	}

    /// <summary>
    /// Applies stored records to the parsed table, ignoring ids it does not know. After that it
    /// builds the colour lookup and the 47 per-stage counters, and it does this even when the
    /// string is empty. Calling it twice would throw on the duplicate colour keys.
    /// </summary>
    public void LoadLocalSave(string archivementStr)
    {
		if (!string.IsNullOrEmpty(archivementStr))
		{
			string[] allStr = archivementStr.Split(new string[] { "/" }, System.StringSplitOptions.RemoveEmptyEntries);
			foreach (string item in allStr)
			{
				string[] archivementInfoStr = item.Split(',');
				ArchivementData archivementData;
				if (m_archivement.TryGetValue(archivementInfoStr[0].ToInt(), out archivementData))
				{
					archivementData.currentProgress = archivementInfoStr[1].ToInt();
					// Progress is a tier index, so it is clamped to the last index. With three
					// targets, a saved progress of 5 becomes 2 and the state becomes Finished.
					if (archivementData.currentProgress > archivementData.targets.Count - 1)
					{
						archivementData.currentProgress = archivementData.targets.Count - 1;
						archivementData.state = ArchivementState.Finished;
					}
					else
					{
						ArchivementState state = (ArchivementState)archivementInfoStr[3].ToInt();
						// A Finished state that does not sit on the last tier is reset to
						// Collecting, so it can be promoted again when the target is met.
						if (state == ArchivementState.Finished && archivementData.currentProgress != archivementData.targets.Count - 1)
						{
							archivementData.state = ArchivementState.Collecting;
						}
						else
						{
							// Otherwise the state with the larger numeric enum value wins, so this
							// depends on the ordering of ArchivementState values.
							archivementData.state =
								(ArchivementState)Math.Max(
									(archivementInfoStr[3].ToInt()),
									(int)archivementData.state);
						}
					}
					archivementData.getNum = archivementInfoStr[2].ToInt();
				}
			}
		}
		// Two achievements with the same colour would make Add throw.
		foreach (var item in ArchivementList.Where(p => p.Color != TBlockColor.None))
		{
			m_colorToArchivement.Add((int)item.Color, item);
		}
		// The loop runs for i from 1 through 47, giving 47 slots, one per colour 1 to 47.
		for (int i = 1; i < 48; i++)
		{
			m_eatBlocksInStage.Add(0);
		}
    }

    /// <summary>
    /// Merges a remote record string into the loaded data. When both sides have the same progress,
    /// it keeps the state with the larger enum value, or the larger getNum if the states match.
    /// Otherwise the side with more progress supplies the state. For example, local progress 1 and
    /// server progress 2 give progress 2 with the server's state. An empty string changes nothing
    /// and does not save.
    /// </summary>
    public void LoadServerData(string dataStr)
    {
		if (!string.IsNullOrEmpty(dataStr))
		{
			string[] allStr = dataStr.Split(new string[] { "/" }, System.StringSplitOptions.RemoveEmptyEntries);
			foreach (string item in allStr)
			{
				string[] archivementInfoStr = item.Split(',');
				ArchivementData archivementData;
				if (m_archivement.TryGetValue(archivementInfoStr[0].ToInt(), out archivementData))
				{
					int curProgress = archivementData.currentProgress;
					int serverProgress = archivementInfoStr[1].ToInt();
					ArchivementState serverState = (ArchivementState)archivementInfoStr[3].ToInt();
					ArchivementState curState = archivementData.state;

					if (serverProgress == curProgress)
					{
						if (serverState != curState)
						{
							archivementData.state = (ArchivementState)Math.Max(((int)serverState), ((int)curState));
						}
						else
						{
							// getNum from the server is merged only on this branch; for tracked
							// ids RefreshArchivement overwrites it anyway.
							archivementData.getNum = Math.Max(archivementData.getNum, archivementInfoStr[2].ToInt());
						}
					}
					else if (serverProgress > curProgress)
					{
						archivementData.state = serverState;
					}
					else
					{
						archivementData.state = curState;
					}
					// Progress never moves backwards, and the clamp below keeps it a valid index
					// into targets.
					archivementData.currentProgress = Math.Max(curProgress, serverProgress);
					if (archivementData.currentProgress > archivementData.targets.Count - 1)
					{
						archivementData.currentProgress = archivementData.targets.Count - 1;
						archivementData.state = ArchivementState.Finished;
					}
				}
			}
			// This re-checks thresholds against the merged progress and then persists the result.
			RefreshArchivement();
			Save();
		}
	}

    /// <summary>
    /// Uses the dictionary indexer, so an id that is absent throws rather than returning null.
    /// </summary>
    public ArchivementData GetArchivementById(ArchivementIDEnum id)
    {
        return m_archivement[(int)id];
    }

    /// <summary>
    /// Exits early unless the user is logged in or the game is offline, and also when there are no
    /// statistics. Each check promotes only from Collecting to CanGetReward, when getNum reaches
    /// targets[currentProgress]; for example, targets [10, 50, 100] at progress 1 with getNum 60
    /// are promoted because 60 is at least 50. States set earlier are never lowered here.
    /// </summary>
    public void RefreshArchivement()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && !GameEnviroment.Instance.OffLineMode)
            return;
        if (LocalUser.Current.GameStatistics == null)
            return;
        for (int i = 0; i < LocalUser.Current.GameStatistics.TotalEatSomeBlocks.Count; i++)
        {
            // Statistic slot i belongs to colour i + 1, the same offset AddEatBlock uses; colours
            // with no achievement are skipped.
            int color = i + 1;
            ArchivementData data = null;
            m_colorToArchivement.TryGetValue(color, out data);
            if (data == null)
                continue;
            int num = LocalUser.Current.GameStatistics.TotalEatSomeBlocks[i];
            data.getNum = num;
            // Colour achievements are promoted without calling InGameNoticeManager.AddAchivement,
            // unlike the id-based checks below.
            if (num >= data.targets[data.currentProgress])
            {
                if (data.state == ArchivementState.Collecting)
                {
                    data.state = ArchivementState.CanGetReward;
                    m_needUploadData = true;
                }
            }
        }
        // Each block below copies one statistic into getNum for a fixed numeric id and applies the
        // same threshold test; a block is skipped when its id is not loaded.
        ArchivementData achivementTemp = null;
        if (m_archivement.ContainsKey(0))
        {
            achivementTemp = m_archivement[0];
            achivementTemp.getNum = LocalUser.Current.FinishedStageCount;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(1))
        {
            achivementTemp = m_archivement[1];
            achivementTemp.getNum = LocalUser.Current.TotalStar;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(2))
        {
            achivementTemp = m_archivement[2];
            achivementTemp.getNum = LocalUser.Current.GameStatistics.ContinuousLoginCount;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(14))
        {
            achivementTemp = m_archivement[14];
            // This reads only element 5 of ChallengeStageFinished, while the check for id 13 sums
            // every element.
            achivementTemp.getNum = LocalUser.Current.GameStatistics.ChallengeStageFinished[5];
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(16))
        {
            achivementTemp = m_archivement[16];
            achivementTemp.getNum = LocalUser.Current.GameStatistics.PetTotalLevel;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(15))
        {
            achivementTemp = m_archivement[15];
            achivementTemp.getNum = LocalUser.Current.GameStatistics.TotalSentiment;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
		if (m_archivement.ContainsKey(13))
		{
            List<int> temp = LocalUser.Current.GameStatistics.ChallengeStageFinished;
            achivementTemp = m_archivement[13];
            achivementTemp.getNum = 0;
            for (int i = 0; i < temp.Count; i++)
            {
                achivementTemp.getNum += temp[i];
            }
			if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
			{
				if (achivementTemp.state == ArchivementState.Collecting)
				{
					achivementTemp.state = ArchivementState.CanGetReward;
					InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
			}
		}
        if (m_archivement.ContainsKey(19))
        {
            achivementTemp = m_archivement[19];
            // Enumerable.Max throws on an empty sequence, so StageScores must contain at least one
            // score when this id is loaded.
            achivementTemp.getNum = LocalUser.Current.StageScores.Max();
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(20))
        {
            achivementTemp = m_archivement[20];
            achivementTemp.getNum = LocalUser.Current.GameStatistics.MaxCombo;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(17))
        {
            achivementTemp = m_archivement[17];
            // Ids 17 and 18 both take 1 or 0 from HasPayment, so a single target of 1 is met as
            // soon as any payment exists.
            achivementTemp.getNum = LocalUser.Current.GameStatistics.HasPayment ? 1 : 0;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(18))
        {
            achivementTemp = m_archivement[18];
            achivementTemp.getNum = LocalUser.Current.GameStatistics.HasPayment ? 1 : 0;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(21))
        {
            achivementTemp = m_archivement[21];
            achivementTemp.getNum = LocalUser.Current.GameStatistics.TotalCostGold;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }

        if (m_archivement.ContainsKey(29))
        {
            achivementTemp = m_archivement[29];
            achivementTemp.getNum = LocalUser.Current.GameStatistics.MaxUseHammerInGame;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(27))
        {
            achivementTemp = m_archivement[27];
            achivementTemp.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatBottle;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(25))
        {
            achivementTemp = m_archivement[25];
            achivementTemp.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatCage;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(24))
        {
            achivementTemp = m_archivement[24];
            achivementTemp.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatColorBomb;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(23))
        {
            achivementTemp = m_archivement[23];
            achivementTemp.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatCream;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(22))
        {
            achivementTemp = m_archivement[22];
            achivementTemp.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatIce;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(26))
        {
            achivementTemp = m_archivement[26];
            achivementTemp.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatTimeBomb;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }
        if (m_archivement.ContainsKey(28))
        {
            achivementTemp = m_archivement[28];
            achivementTemp.getNum = LocalUser.Current.GameStatistics.LeftZeroStepInGame;
            if (achivementTemp.getNum >= achivementTemp.targets[achivementTemp.currentProgress])
            {
                if (achivementTemp.state == ArchivementState.Collecting)
                {
                    achivementTemp.state = ArchivementState.CanGetReward;
                    InGameNoticeManager.Instance.AddAchivement(achivementTemp);
                    m_needUploadData = true;
                }
            }
        }

        // The count is taken over the whole list, so it also includes states that came from the
        // save data or from a server merge.
        CanGetRewardAchivementCount = 0;
        for (int i = 0; i < ArchivementList.Count; i++)
        {
            if (ArchivementList[i].state == ArchivementState.CanGetReward)
            {
                CanGetRewardAchivementCount++;
            }
        }
    }

    /// <summary>
    /// Saves are deferred until loading has finished and the map screen is active, so promotions
    /// during play are written at most once on returning to the map.
    /// </summary>
    public void Update()
    {
        if (GlobalVars.IsLoading)
            return;
        if (GlobalVars.CurAppFlow == TAppFlow.Map)
        {
            if (m_needUploadData)
            {
                Save();
                m_needUploadData = false;
            }
        }
    }

    /// <summary>
    /// Returns the tier index held before advancing, which is the tier just claimed. At the last
    /// tier the achievement becomes Finished and progress stays put; otherwise it returns to
    /// Collecting and moves to the next tier. For example, targets [10, 50, 100] at progress 0
    /// return 0 and move to progress 1. The RefreshArchivement call that follows can promote it
    /// again right away if getNum already meets the next target.
    /// </summary>
    private int RefreshArchivementState(ArchivementIDEnum id)
    {
        ArchivementData data = m_archivement[(int)id];
        int save = data.currentProgress;
        if (data.currentProgress >= data.targets.Count - 1)
        {
            data.state = ArchivementState.Finished;
        }
        else
        {
            data.state = ArchivementState.Collecting;
        }
        if (data.state == ArchivementState.Collecting)
        {
            data.currentProgress++;
        }
        RefreshArchivement();
        return save;
    }

    public bool GetArchivementReward(ArchivementIDEnum id, out GameRewards.RewardValue reward)
    {
        ArchivementData data = GetArchivementById(id);
        if (data.state == ArchivementState.CanGetReward)
        {
            // The tier index must be taken before progress advances; it selects the reward both
            // for granting and for returning.
            var save = RefreshArchivementState(id);
            AddReward(id, save);
            // Rewards are indexed by tier, parallel to targets, so Items needs an entry for every
            // target index.
            reward = data.rewards.Items[save];
            Save();
            CloudLoginManager.Instance.UploadUserData(null, null);
            return true;
        }
        // Nothing is granted unless the state is CanGetReward, and the out value is then null.
        reward = null;
        return false;
    }

    /// <summary>
    /// Gold and PetPoint rewards are granted here; Item and other reward types are accepted but
    /// grant nothing in this method.
    /// </summary>
    private void AddReward(ArchivementIDEnum id, int rewardindex)
    {
        ArchivementData data = m_archivement[(int)id];
        GameRewards.RewardValue reward = data.rewards.Items[rewardindex];
        switch (reward.Type)
        {
            case GameRewardType.Gold:
                // The event tag is set before AddCoins is called.
                PaymentManager.CoinsEvent = "Achievement";
                PaymentManager.GetInstance().AddCoins(reward.Value, true);

                // The GameAnalytics events are sent only when EnableGA is set, while the TDGA
                // reward call below runs for every gold reward.
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", reward.Value, "Archivement", id.ToString());
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Archivement:Gold_" + data.id, (float)reward.Value);
                }

                TDGAVirtualCurrency.OnReward(reward.Value, "Archivement");
                break;
            case GameRewardType.Item:
                break;
            case GameRewardType.PetPoint:
                PetManager.Singleton.AddPetPoint(reward.Value);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Archivement:PetPoint_" + data.id, (float)reward.Value);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", reward.Value, "Archivement", data.id.ToString());
                }

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Writes every entry in ArchivementList order, in the same slash-joined format that
    /// LoadLocalSave reads, replacing the whole stored record.
    /// </summary>
    public void Save()
    {
        string localStr = string.Empty;
        foreach (var item in ArchivementList)
        {
            if (localStr.Length > 0)
            {
                localStr += "/";
            }
            localStr += string.Format("{0},{1},{2},{3}", ((int)item.id).ToString(), item.currentProgress, item.getNum, ((int)item.state).ToString());
        }
        DB.SetString("ArchivementData", localStr);
    }

    /// <summary>
    /// Builds the same string as Save but returns it instead of storing it.
    /// </summary>
    public string GetArchivementStr()
    {
        string localStr = string.Empty;
        foreach (var item in ArchivementList)
        {
            if (localStr.Length > 0)
            {
                localStr += "/";
            }
            localStr += string.Format("{0},{1},{2},{3}", ((int)item.id).ToString(), item.currentProgress, item.getNum, ((int)item.state).ToString());
        }
        return localStr;
    }
}

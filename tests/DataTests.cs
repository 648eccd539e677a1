using System;
using System.Linq;
using Xunit;

// The data files of src/Resources, each read by its manager's own loading code at the game's start (or when its
// window opens): the values the managers hold are those of the files' rows.
[Collection("game")]
public class DataTests
{
    readonly GameFixture m_game;
    public DataTests(GameFixture game) { m_game = game; }

    /// <summary>
    /// The i-th item of a reward list; it throws when the row has fewer items.
    /// </summary>
    static GameRewards.RewardValue Reward(GameRewards rewards, int i = 0) => rewards.Items[i];

    // Archivement.txt: ten rows, e.g. "CollectStars 1 10,40,90 1 gold:20;petpoint:20;gold:100 IconStar 0 2 0".
    [Fact]
    public void AchievementsAreTheRowsOfArchivementTxt()
    {
        var list = ArchivementManager.Instance.ArchivementList;
        Assert.Equal(10, list.Count);
        var stars = ArchivementManager.Instance.GetArchivementById((ArchivementIDEnum)1);
        Assert.Equal(new[] { 10, 40, 90 }, stars.targets);
        Assert.Equal(GameRewardType.PetPoint, Reward(stars.rewards, 1).Type);
        Assert.Equal("IconStar", stars.targetImg);
        Assert.Equal(TBlockColor.Red, ArchivementManager.Instance.GetArchivementById((ArchivementIDEnum)3).Color);
        Assert.Equal((ArchivementType)1, ArchivementManager.Instance.GetArchivementById(ArchivementIDEnum.PassChallengeCount).type);
    }

    // Mission.txt: a new player's mission is row 0, "0 3 5 gold:50" (finish 5 stages for 50 coins).
    [Fact]
    public void NewPlayersMissionIsTheFirstRowOfMissionTxt()
    {
        var mission = MissionManager.Instance.CurMission;
        Assert.Equal(0, mission.ID);
        Assert.Equal((int)MissionManager.MissionCase.FinishStage, mission.Type);
        Assert.Equal(new[] { 5 }, mission.Values);
        Assert.Equal(GameRewardType.Gold, Reward(mission.Rewards).Type);
        Assert.Equal(50, Reward(mission.Rewards).Value);
    }

    // PetData.txt: 13 pets; those open at stage 0 are a new player's own; Rabbit is bought with 300 coins.
    [Fact]
    public void PetsAreTheRowsOfPetDataTxt()
    {
        var pets = PetManager.Singleton.PetsList;
        Assert.Equal(13, pets.Count);
        var rabbit = pets.Single(p => p.id == (PetEnum)7);
        Assert.Equal(PetUnlock.PetUnlockCondition.Gold, rabbit.unlock.condition);
        Assert.Equal(300, rabbit.unlock.param);
        Assert.Equal(new[] { 80, 160, 320, 640 }, rabbit.exps);
        Assert.Equal(10, pets.Single(p => p.id == (PetEnum)5).openStage);
        Assert.Equal(new[] { 1, 2, 3, 4 }, PetManager.Singleton.MyPets.Keys.Select(p => (int)p).OrderBy(p => p));
    }

    // BoxStage.txt: riddle 2 opens at stage 20; its 4th box gives 150 coins and 2 rainbows.
    [Fact]
    public void RiddlesAreTheRowsOfBoxStageTxt()
    {
        Assert.Equal(8, RiddleManager.Singleton.GetOpenStage(1));
        Assert.Equal(20, RiddleManager.Singleton.GetOpenStage(2));
        var box = RiddleManager.Singleton.GetBoxRewards(2, 4);
        Assert.Equal(150, box[0].Value);
        Assert.Equal(PurchasedItem.ItemInGame_Rainbow, box[1].ItemId);
        Assert.Equal(2, box[1].Value);
    }

    // TimeStage.txt: a running random time stage (as a former session saved it) takes its rewards from row 99999.
    [Fact]
    public void RunningTimeStageTakesItsRewardsFromTimeStageTxt()
    {
        // These keys are set as a former session would leave them. The end time is one day ahead,
        // so Reload sees the stage as still running.
        DB.SetInt("TimeStageType", (int)TimeStageManager.TimeStageType.Random);
        DB.SetLong("TimeStageEndTime", GlobalVars.TimeNow.AddDays(1).Ticks);
        DB.SetIntArray("TimeStages", new[] { 3, 6, 11 });
        try
        {
            TimeStageManager.Instance.Reload();
            var stages = TimeStageManager.Instance.TargetStages;
            Assert.True(TimeStageManager.Instance.Active);
            Assert.Equal(new[] { 3, 6, 11 }, stages.Select(p => p.Stage));
            // Each stage takes its rewards from row 99999 of TimeStage.txt, not from its own stage
            // number.
            Assert.Equal(20, Reward(stages[0].Rewards).Value);
            Assert.Equal(PurchasedItem.ItemInGame_Hammer, Reward(stages[1].Rewards).ItemId);
            Assert.Equal(PurchasedItem.ItemInGame_Rainbow, Reward(stages[2].Rewards, 1).ItemId);
        }
        finally
        {
            // The end time is set to its minimum so the stage reads as over, then the manager is
            // reloaded. The game in this process is shared by the collection, and a running time
            // stage would carry into later tests.
            DB.SetLong("TimeStageEndTime", DateTime.MinValue.Ticks);
            TimeStageManager.Instance.Reload();
        }
    }

    // The Activity*.txt files, read by ActivityManager at the start.
    [Fact]
    public void ActivitiesAreTheRowsOfTheActivityFiles()
    {
        var am = ActivityManager.Singleton;
        Assert.Equal(4, am.GetActivitiesData().Count);
        var draw = am.GetActivityData(3);
        Assert.Equal(ActivityManager.ActivityType.LUCKY_DRAW, draw.type);
        Assert.Equal(2099, draw.timeParam.endDate.Year);
        Assert.Equal(1440, am.GetActivityData(4).timeParam.lastTime);
        var day7 = am.GetLevelData(7);
        Assert.Equal(24, day7.level);
        Assert.Equal(40, day7.restartGold);
        Assert.Equal(2, Reward(day7.rewards, 1).TimeLimit);
        Assert.Equal(12, am.GetLuckyDrawRewardData().Count);
        Assert.True(am.GetLuckyDrawRewardData()[0].isGoldBoard);
        Assert.Equal(20, am.GetLuckyDrawGiftData()[2].time);
        Assert.Equal(new[] { 4, 3, 6 }, am.LuckyDrawRandSec[1].sec);
        Assert.Equal(50, am.PhoneFareActivities[1].param);
        Assert.Equal(30, am.MissionActivities[1].Values[0]);
    }

    // DailyRewards.txt: the sign-in window shows each day's reward.
    [Fact]
    public void DailyRewardsWindowShowsTheRowsOfDailyRewardsTxt()
    {
        LoginState.Instance.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIDailyRewards>());
        m_game.Host.Run("wait 0.5");
        var screen = m_game.Run("screen");
        // The window is closed before the asserts, so a failed assert does not leave it open in
        // the shared game.
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        m_game.Host.Run("wait 0.5");
        Assert.Contains("UIDailyRewards/Day1Board/CountLabel label=\"x20\"", screen);
        Assert.Contains("UIDailyRewards/Day4Board/CountLabel label=\"x30\"", screen);
        Assert.Contains("UIDailyRewards/Day7Board/TimeLimit sprite=", screen);
        Assert.DoesNotContain("UIDailyRewards/Day6Board/TimeLimit", screen);
    }

    // LevelRewards.txt: on the map, stage 4's reward board tells what reaching it gives (row 4: ItemName1, the hammer).
    [Fact]
    public void MapRewardBoardTellsTheRewardOfLevelRewardsTxt()
    {
        // This runs in its own process because WinStage1 needs a new player and seed 1. The stage
        // info window that is open after the story is closed first so the tap reaches the map.
        var output = HostRun.Run(CloudTests.WinStage1 + "click NGUIRootUI/CenterAnchor/UIStageInfo/CloseBtn\nwait 1\n" +
            "tap Map3D/MapArea1(Clone)/Reward4/StageRewardBoard\nwait 0.5\nscreen\nquit\n", null, null, 1);
        Assert.Contains("UIInGameNotice/NoticeLabel label=\"Reach stage 4 to get: Hammer\"", output);
        Assert.DoesNotContain("[error]", output);
    }
}

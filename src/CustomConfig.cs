/*
 * Holds static game settings: built-in defaults, values read from a config source, and version
 * identifiers chosen by skin. Init reads the guide rewards and the stage thresholds for the lucky
 * draw, gift and watch-video features. InitBuildConfig parses comma-separated coin tables and
 * map-area end depths. InitVersionCode writes a numeric version code, a version string and an
 * analytics version onto the game environment according to the current skin and, for some skins,
 * the editor channel.
 */
using UnityEngine;
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;

public class CustomConfig  {

	public static string ProjectCode = "ComeOnCooky";

	/// <summary>
	/// Start speed and a negative acceleration for the lucky draw.
	/// </summary>
	public static float LukyDrawStartSpeed = 800;
	public static float LuckyDrawAccelerate = -80;

	/// <summary>
	/// Default stage thresholds, which Init replaces with the config values.
	/// </summary>
	public static int OpenLuckyDrawStage = 25;
	public static int OpenGiftStage = 0;
	public static int OpenFailWatchVideoStage = 0;

	public static int DrawCoin = 35;
    public static readonly string BeeEatEffect = "MilkPotbrokenEffect";

	/// <summary>
	/// Filled by Init and added to on every call, so calling Init twice would repeat the rewards.
	/// </summary>
	public static List<GameRewards> GuideRewards = new List<GameRewards>();

	/// <summary>
	/// The numeric code, the version string and the analytics version are set together for each
	/// branch. A skin not listed here, or a DessertCrush build on a channel other than the two
	/// handled, leaves all three fields unchanged.
	/// </summary>
	public static void InitVersionCode() {
		if(GameEnviroment.Instance.CurSkin == SkinName.FairySaga){
            GameEnviroment.Instance.clientVersionNumber = 733172;
            GameEnviroment.Instance.VersionString = "733172";
            GameEnviroment.Instance.GAVersion = "7.3.3172";
        }else if(GameEnviroment.Instance.CurSkin == SkinName.CandyWorld){
            if(GameEnviroment.Instance.EditorChannel == Channel.GooglePlay) {
	            GameEnviroment.Instance.clientVersionNumber = 7303151;
	            GameEnviroment.Instance.VersionString = "7303151";
	            GameEnviroment.Instance.GAVersion = "7.30.3151";
            }else {
	            GameEnviroment.Instance.clientVersionNumber = 1003115;
	            GameEnviroment.Instance.VersionString = "1003115";
	            GameEnviroment.Instance.GAVersion = "1.0.3115";
            }
		}else if(GameEnviroment.Instance.CurSkin == SkinName.FishCrush){
            GameEnviroment.Instance.clientVersionNumber = 740000;
            GameEnviroment.Instance.VersionString = "740000";
            GameEnviroment.Instance.GAVersion = "7.4.0000";
        }else if(GameEnviroment.Instance.CurSkin == SkinName.CookieBlast){
            GameEnviroment.Instance.clientVersionNumber = 183151;
            GameEnviroment.Instance.VersionString = "183151";
            GameEnviroment.Instance.GAVersion = "1.8.3151";
        }else if(GameEnviroment.Instance.CurSkin == SkinName.DessertCrush){
            if(GameEnviroment.Instance.EditorChannel ==  Channel.GooglePlay) {
	            GameEnviroment.Instance.clientVersionNumber = 724;
	            GameEnviroment.Instance.VersionString = "724";
	            GameEnviroment.Instance.GAVersion = "7.2.4";
            }else if(GameEnviroment.Instance.EditorChannel ==  Channel.RalsaVio) {
	            GameEnviroment.Instance.clientVersionNumber = 683;
	            GameEnviroment.Instance.VersionString = "683";
	            GameEnviroment.Instance.GAVersion = "6.8.3";
            }
        }else if(GameEnviroment.Instance.CurSkin == SkinName.JewelMania){
            GameEnviroment.Instance.clientVersionNumber = 173151;
            GameEnviroment.Instance.VersionString = "173151";
            GameEnviroment.Instance.GAVersion = "1.7.3151";
        }else if(GameEnviroment.Instance.CurSkin == SkinName.CandyMania){
            GameEnviroment.Instance.clientVersionNumber = 110;
            GameEnviroment.Instance.VersionString = "1.1.0";
            GameEnviroment.Instance.GAVersion = "1.1.0";
        }else if(GameEnviroment.Instance.CurSkin == SkinName.FarmCrush){
            GameEnviroment.Instance.clientVersionNumber = 100;
            GameEnviroment.Instance.VersionString = "1.0.0";
            GameEnviroment.Instance.GAVersion = "1.0.0";
        }else if(GameEnviroment.Instance.CurSkin == SkinName.JellyJam){
            GameEnviroment.Instance.clientVersionNumber = 103;
            GameEnviroment.Instance.VersionString = "103";
            GameEnviroment.Instance.GAVersion = "1.0.3";
        }
	}
	public static void Init(ConfigOperator config)
	{
		// Rewards are separated by "|" and empty pieces are dropped, so "a||b" yields two rewards,
		// each turned into a reward by CapsConfig.
		string[] buyOnceRewardStr = config.GetStringValue("GuideRewards").Split(
            new string[] { "|" }, System.StringSplitOptions.RemoveEmptyEntries
            );
		for (int i = 0; i < buyOnceRewardStr.Length; i++)
		{
			GuideRewards.Add(CapsConfig.TranslateStrToRewards(buyOnceRewardStr[i]));
		}
		OpenLuckyDrawStage = config.GetIntValue("OpenLuckyDrawStage");
		OpenGiftStage = config.GetIntValue("OpenGiftStage");
		OpenFailWatchVideoStage = config.GetIntValue("OpenFailWatchVideoStage");
	}

	public static int[] CoinBase;
	public static int[] CoinExtra;
	public static void InitBuildConfig(ConfigOperator config)
	{
		// An empty or missing value leaves the existing array as it is, which is null if nothing
		// set it before.
		string coinBase = config.GetStringValue ("CoinBase");
		if(!string.IsNullOrEmpty (coinBase)) {
			// "10,20,30" becomes the array [10, 20, 30], one entry per comma-separated piece.
			string[] arr = coinBase.Split (new char[]{ ',' });
			CoinBase = new int[arr.Length];
			for (int i = 0; i < CoinBase.Length; i++) {
				CoinBase [i] = arr[i].ToInt ();
			}
		}

		string coinExtra = config.GetStringValue ("CoinExtra");
		if(!string.IsNullOrEmpty (coinExtra)) {
			string[] arr = coinExtra.Split (new char[]{ ',' });
			CoinExtra = new int[arr.Length];
			for (int i = 0; i < CoinExtra.Length; i++) {
				CoinExtra [i] = arr[i].ToInt ();
			}
		}
		// Map-area end depths are written straight into CapsConfig rather than kept here.
		string z = config.GetStringValue ("MapAreaEndPosZ");
		if(!string.IsNullOrEmpty (z)) {
			string[] arr = z.Split (new char[]{ ',' });
			CapsConfig.MapAreaEndPoszArray = new float[arr.Length];
			for (int i = 0; i < CapsConfig.MapAreaEndPoszArray.Length; i++) {
				// Invariant culture makes "12.5" parse the same way on devices whose locale uses a
				// decimal comma.
				CapsConfig.MapAreaEndPoszArray [i] = System.Convert.ToSingle (arr [i], System.Globalization.CultureInfo.InvariantCulture);
			}
		}
	}
}

/*
 * Holds the game's build and runtime settings as Inspector-editable fields on a MonoBehaviour
 * reached through the static Instance, which Awake sets and Update sets again when it is null.
 * Other code reads it for flags, keys and ad platform lists; LandeTroAdapter.Init, for example,
 * walks AdsPlatform to register each platform's ids. On Android, helper methods read the app's
 * manifest meta-data through JNI to pick the channel, SDK name and login mode, falling back to
 * ChannelName. ExecuteInEditMode lets Awake and Update run in the editor as well, so Instance is
 * set outside play mode.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

[ExecuteInEditMode]
public class GameEnviroment : MonoBehaviour
{
	/// <summary>
	/// Shared access point used by Adjust.onCreate and LandeTroAdapter.Init, among others; it is
	/// null until an instance has woken.
	/// </summary>
	public static GameEnviroment Instance;


	public int clientVersionNumber;

	public Language CurLanguage;

	public bool UseRewardCode;

	public string TA_AppId;
	public string AppUrl;
	public string FbUrl;
	public string FbAppLink;
	public string RateUrl;

	public string FacebookHeartId;

	public bool UseShaderEffects;
	public bool OpenDevModeOnMobile;

	public string GA_GameKey;
	public string GA_SecretKey;

	public bool EnableGA;
	public bool EnableTD;
	public bool EnableUMeng;
	public bool EnableAdjust;

	public bool EnableRecordInit;

    public bool UseSms;
	public bool TestAD;
    

    public bool FastEnter;

	public bool EnableBugly;
	public string BuglyKey;

    public bool DisableRewardedVideoIntervalControll;

    public string UMengAppKey;
    public string ChannelName;


    public bool VictoryFailAnimation;
    public bool EnableFreeHeart;
    public bool EnableRiddleStage;
    public bool EmptyProject;
    public int TestRiddleStage;
    public bool TestTimeStage;
    public int TestVersionStageCount;
    public int HideStore;

	public bool PaymentPointUploadToServer;
	public bool OpenBigBlockGame;
	public bool UseSDKQuit;

    public SkinName CurSkin;

    public bool OffLineMode;
    public bool OpenAddOneStep;

    public bool OpenGiftGuide;
    public bool BirdFlyAnimation=true;
    public bool OpenTimeStage;
    public bool OpenPlaneBomb;
    public bool ABTestIncreaseIAP;
    public int BlockerSelectorWidth;
    public bool OpenAITest;

	public bool OpenCheckFuuu;

    public bool OpenDoubleCoins;

    public string VersionString="0";
    public string GAVersion = "0.0.0";
    public int EffectLevel=1;

	public string AdjustId=string.Empty;
	public bool AdjustProductionMode=true;

	public Channel EditorChannel;

	public string FacebookId=string.Empty;
	public bool UseChallenge=true;

	/// <summary>
	/// Marked NonSerialized so the cache is not stored; LanguageStr fills it on first read.
	/// </summary>
	[NonSerialized]
	string m_languageStr;
	public bool IsTestServer;

	public bool HoldingBannerInGame;
	public float HoldingBannerHeightReduce;

	public string LibPath=string.Empty;
	public string ProjectPath=string.Empty;

	public bool EnableAsyncOperation=true;

	public string Currency="CNY";

	public List<string> ChannelPaymentIds=new List<string>();

	public bool useLoginUI = true;
	public bool useComic = true;
	public bool useMiniMap = true;
	public bool OpenGift = true;

	public float PurchaseRemoveAds=4.99f;
	public bool PurchaseExtraHeart=true;

	public bool EnableStarterPack = true;

	public bool EnableMoveWhenDroping = true;

	public string KochavaAppKey;
	public string AppsFlyerKey;
	public List<AdParameters> AdsPlatform=new List<AdParameters>();

	#region GETTER SETTER

	[HideInInspector]
	public string LanguageStr {
		// Caches the enum name of CurLanguage on first read; later changes to CurLanguage are not
		// picked up until the setter assigns null or an empty string.
		get {
			if (string.IsNullOrEmpty (m_languageStr)) {
				m_languageStr = CurLanguage.ToString ();
			}
			return m_languageStr;
		}
		set { m_languageStr = value; }
	}
	[Serializable]
	public class AdParametersId
	{
		public string id;
		public int maxPopCount = 0;
		public int popSpace = 0;
	}

	/// <summary>
	/// Per-platform ad settings; the four id lists and openRule are passed to
	/// TelviDor.SetAdvertisementId in LandeTroAdapter.Init.
	/// </summary>
	[Serializable]
	public class AdParameters
	{
		public TelviDor.AdPlatform platform;
		public string appId;
		public string appKey;

		public List<string>bannerIds=new List<string>();
		public List<string>naviteIds=new List<string>();
		public List<string>insertIds=new List<string>();
		public List<string>videoIds=new List<string>();

		public bool openRule;

		/// <summary>
		/// Each Set*Id method adds the id only when its list lacks it, so repeated calls never
		/// create duplicates.
		/// </summary>
		public void SetBannerId( string id)
		{
			if(bannerIds.Contains(id))
			{
				return;
			}
			bannerIds.Add(id);

		}
		public void SetNaviteId( string id)
		{
			if(naviteIds.Contains(id))
			{
				return;
			}
			naviteIds.Add(id);
		}

		public void SetVideoId( string id)
		{
			if(videoIds.Contains(id))
			{
				return;
			}
			videoIds.Add(id);
		}

		public void SetInsertId( string id)
		{
			if(insertIds.Contains(id))
			{
				return;
			}
			insertIds.Add(id);
		}
	}

	/// <summary>
	/// Returns an existing entry for the platform unchanged, ignoring the new appid and appkey;
	/// only a platform not yet in AdsPlatform gets a new entry filled with them and appended.
	/// Example: SetAdParameters(p, "a", "k") followed by SetAdParameters(p, "b", "m") leaves appId
	/// "a".
	/// </summary>
	public AdParameters SetAdParameters( TelviDor.AdPlatform platform,string appid,string appkey)
	{
		var ad = AdsPlatform.FirstOrDefault (p => p.platform == platform);
		if (ad == null) {
			ad = new AdParameters ();
		} else {
			return ad;
		}
		ad.appId = appid;
		ad.appKey = appkey;
		ad.platform = platform;
		AdsPlatform.Add (ad);
		return ad;
	}

	#endregion

	/// <summary>
	/// Clearing is the only way to replace stored app ids, since SetAdParameters never overwrites
	/// an existing platform entry.
	/// </summary>
	public void ClearADParameters()
	{
		AdsPlatform.Clear ();
	}

	#region 事件

	public void OnValidate ()
	{
		// Strips the "ClientProject/Assets" tail from the Assets path so ProjectPath is the folder
		// above ClientProject: a dataPath of "X/ClientProject/Assets" gives ProjectPath "X/" and
		// LibPath "X/Libs\". If that tail is absent, the full data path is used unchanged.
		string path = UnityEngine.Application.dataPath.Replace ("ClientProject/Assets", string.Empty);
		LibPath = path + "Libs\\";
		ProjectPath = path;
	}


	#region WiteMarket

	/// <summary>
	/// Only Android acts, calling goToMarket on the current activity; the using blocks release both
	/// JNI references afterwards. Other platforms return without action.
	/// </summary>
	public void OpenMarket ()
	{
		switch (UnityEngine.Application.platform) {
		case RuntimePlatform.Android:
			using (var jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {

				using (var jo = jc.GetStatic<AndroidJavaObject> ("currentActivity")) {
					jo.Call ("goToMarket");

				}
			}
			break;

		}
	}

	/// <summary>
	/// Reads the "LandeTro_Channel" manifest meta-data; a missing or empty value falls back to
	/// ChannelName. Any JNI exception yields ChannelName, or "error channel" when ChannelName is
	/// empty, and non-Android platforms get ChannelName directly.
	/// </summary>
	public string GetChannelName ()
	{
		try {
			switch (UnityEngine.Application.platform) {
			case RuntimePlatform.Android:
				AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				if (unityPlayer == null)
				{
					return string.Empty;
				}
				AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				AndroidJavaObject packageName = currentActivity.Call<AndroidJavaObject>("getPackageName", new object[0]);
				AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager", new object[0]);
				string value = packageName.Call<string>("toString", new object[0]);
				int num = 128;
				AndroidJavaObject applicationInfo = packageManager.Call<AndroidJavaObject>("getApplicationInfo", new object[]
				{
					value,
					num
				});
				AndroidJavaObject metaData = applicationInfo.Get<AndroidJavaObject>("metaData");
				string appid = metaData.Call<string>("getString", new object[]
				{
					"LandeTro_Channel"
				});

				if (string.IsNullOrEmpty (appid)) {
					
					return Instance.ChannelName;
				} else {
					return appid;
				}

				
			}
		} catch {
			if (string.IsNullOrEmpty (Instance.ChannelName))
				return "error channel";
			else
				return Instance.ChannelName;
		}
		return Instance.ChannelName;
	}
	#endregion

	/// <summary>
	/// The comparison is exact and case-sensitive; on platforms other than Android and iOS
	/// GetSDKName returns an empty string, so only CheckIsSDK("") is true there.
	/// </summary>
	public bool CheckIsSDK (string sdk)
	{
		var currentName = GetSDKName ();

		return currentName.Equals (sdk);
	}

	/// <summary>
	/// Gets the SdkName.
	/// </summary>
	/// <returns>The SdkName.</returns>
	public string GetSDKName ()
	{
		// Android prefers the "sdkName" meta-data and falls back to ChannelName when it is missing
		// or empty; iOS always uses ChannelName. Unlike GetChannelName, JNI exceptions here reach
		// the caller.
		if (RuntimePlatform.Android == UnityEngine.Application.platform) {

			var appid = GetMetaStringAndroid ("sdkName");
			if (string.IsNullOrEmpty (appid)) {

				return Instance.ChannelName;
			} else {
				return appid;
			}

		} else if (RuntimePlatform.IPhonePlayer == UnityEngine.Application.platform) {
			return Instance.ChannelName;
		}
		return string.Empty;
	}


    /// <summary>
    /// 用什么登陆模式 true 短信 false facebook登陆
    /// </summary>
    /// <returns></returns>
    public bool IsSmsMode()
    {
        // Only the exact Android meta-data value "open" gives true; a missing or different value,
        // and every other platform, gives false.
        if (RuntimePlatform.Android == UnityEngine.Application.platform)
        {
            var appid = GetMetaStringAndroid("useSms");
            if (string.IsNullOrEmpty(appid))
            {
                return false;

            }
            else
            {
                return appid.Equals("open");
            }

        }
        else if (RuntimePlatform.IPhonePlayer == UnityEngine.Application.platform)
        {
            return false;
        }
        return false;
    }

	/// <summary>
	/// Looks up the ApplicationInfo for the app's own package name and reads one string from its
	/// meta-data Bundle. There is no try/catch, so callers receive any JNI exception.
	/// </summary>
	public string GetMetaStringAndroid (string key)
	{
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject packageName = currentActivity.Call<AndroidJavaObject>("getPackageName", new object[0]);
		AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager", new object[0]);
		string value = packageName.Call<string>("toString", new object[0]);
		int num = 128;
		AndroidJavaObject applicationInfo = packageManager.Call<AndroidJavaObject>("getApplicationInfo", new object[]
		{
			value,
			num
		});
		AndroidJavaObject metaData = applicationInfo.Get<AndroidJavaObject>("metaData");

		string appid = metaData.Call<string>("getString", new object[]
		{
			key
		});
		return appid;
	}
	#endregion


	/// <summary>
	/// Awake overwrites Instance, so with several GameEnviroment objects the one that woke last is
	/// used.
	/// </summary>
	private void Awake ()
	{
		Instance = this;
	}

	/// <summary>
	/// Restores Instance when it reads as null, which also covers a destroyed object since Unity's
	/// == reports those as null.
	/// </summary>
	private void Update ()
	{
		if (Instance == null)
		{
			Instance = this;

		}


	}

}

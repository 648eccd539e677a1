/*
 * Wraps an Android ad plugin behind a singleton. Callers register platforms with SetAppId and ad
 * unit ids with SetAdvertisementId; Init then packs both into a JSON array and hands it, with the
 * current activity, to the plugin's Init. The plugin reports back through InitCallback and
 * AdCallback as pipe-separated strings, which update per-id AdState values, run stored one-shot
 * callbacks and raise the public events; an init success requests loads for all four ad types. The
 * Show methods take the first platform, in registration order, whose ad is Loaded and pass its
 * rule check, remember the shown id and call the plugin; later click, show, cancel and reward
 * messages count only for that remembered id. Load requests are held back per id for 30 seconds
 * while Requesting, and failed loads retry until 20 consecutive errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;



public class TelviDor : MBSingleton<TelviDor>
{
    /// <summary>
    /// The names cross the plugin boundary: ToString sends them to the plugin, Init lowercases them
    /// for the JSON "sdk" field, and the callbacks turn them back with a case-sensitive Enum.Parse,
    /// so a reply whose name doesn't match throws.
    /// </summary>
    public enum AdPlatform
    {
        none,
        upltv,
        ledou,
        heyzap,
        Max
    }
    public enum AdState
    {
        None,
        Loaded,
        Click,
        Played,
        Cancel,
        Error,
        Reward,
        Requesting
    }

    /// <summary>
    /// AdCallback casts the plugin's numeric type field straight to this enum, so the numbers
    /// follow declaration order: Insert 0, Banner 1, Video 2, Native 3. Init uses the lowercased
    /// names as JSON keys.
    /// </summary>
    public enum AdType
    {
        Insert,
        Banner,
        Video,
        Native
    }
    /// <summary>
    /// One ad unit id with its own rule and load state. LoadAd reads requestStartTime to hold back
    /// repeat requests for 30 seconds.
    /// </summary>
    private class AdId
    {
        public AdsRule Rule { get; set; }
        public AdState state { get; set; }
        public DateTime requestStartTime { get; set; }
        public string id { get; set; }
    }

    /// <summary>
    /// Holds every id of one ad type on one platform. The request*Id fields record the id last
    /// shown for that type and filter which click, show, cancel and reward messages AdCallback
    /// accepts. The two callbacks are one-shot and are cleared after they run.
    /// </summary>
    private class AdParameter
    {
        public AdType type { get; set; }

        public List<AdId> Ids { get; set; }

        /// <summary>
        /// Counts consecutive load errors. OnAdError retries only while the count is below 20, and
        /// OnAdLoaded sets it back to 0.
        /// </summary>
        public float errorCount { get; set; }

        public string requestingInsertId { get; set; }

        public Action insertCallback { get; set; }

        public string reuqestVideoId { get; set; }

        public string requestBannerId { get; set; }

        public string requestNativeId { get; set; }

        public Action videoCallback { get; set; }

        /// <summary>
        /// An empty id selects the first registered id, and an unknown id yields None. For example,
        /// with ids "a" and "b", GetState("b") returns b's state.
        /// </summary>
        public AdState GetState(string id="")
        {
            if (string.IsNullOrEmpty(id))
            {
                return Ids.FirstOrDefault().state;
            }
            var p = Ids.FirstOrDefault(p1 => p1.id==id);
            if (p == null)
            {
                return  AdState.None;
            }
            return p.state;
        }

        /// <summary>
        /// Uses the same lookup as GetState, but an unknown id yields DateTime.MinValue.
        /// </summary>
        public DateTime GetRequestTime(string id = "") {
            if (string.IsNullOrEmpty(id))
            {
                return Ids.FirstOrDefault().requestStartTime;
            }
            var p = Ids.FirstOrDefault(p1 => p1.id == id);
            if (p == null)
            {
                return DateTime.MinValue;
            }
            return p.requestStartTime;

        }

        /// <summary>
        /// An unknown non-empty id is ignored and nothing changes.
        /// </summary>
        public void SetRequestTime(DateTime requestStartTime, string id) {
            if (string.IsNullOrEmpty(id))
            {
                 Ids.FirstOrDefault().requestStartTime = requestStartTime ;
                return;
            }
            var p = Ids.FirstOrDefault(p1 => p1.id == id);
            if (p != null)
            {
                p.requestStartTime = requestStartTime;
            }
        }

        /// <summary>
        /// An empty id targets the first registered id. An unknown id is ignored, so a callback
        /// carrying an id that was never registered leaves every state unchanged.
        /// </summary>
        public void SetAdState(AdState state, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                Ids.FirstOrDefault().state = state;
                return;
            }
            var p = Ids.FirstOrDefault(p1 => p1.id == id);
            if (p != null)
            {
                p.state = state;
            }
        }
    }

    /// <summary>
    /// Per-platform credentials and init flag. Rule is passed as the parent when ad rules are
    /// created, and OnAdCancel updates it by ad type.
    /// </summary>
    private class SdkParameter
    {
        public AdPlatform platform { get; set; }
        public string appid { get; set; }
        public string appkey { get; set; }
        public bool hasinit { get; set; }
        public SDKRule Rule { get; set; }
    }

    /// <summary>
    /// Stays null until Init creates it. Init treats a non-null value as already initialized.
    /// Pause, resume, destroy and the hide methods do nothing while it is null. The Show paths
    /// reach it only after GetPriority finds a platform the plugin has reported initialized.
    /// </summary>
    AndroidJavaClass m_plugin;

    /// <summary>
    /// Registration order from SetAppId. It sets the priority for GetPriority and the public
    /// FindState, and the order of entries in the Init JSON.
    /// </summary>
    List<AdPlatform> m_sdklist = new List<AdPlatform>();

    Dictionary<AdPlatform, SdkParameter> m_sdkParameters = new Dictionary<AdPlatform, SdkParameter>();

    /// <summary>
    /// Maps platform to ad type to ids. A platform gets an entry only through SetAdvertisementId.
    /// </summary>
    Dictionary<AdPlatform, Dictionary<AdType, AdParameter>> m_adParameters = new Dictionary<AdPlatform, Dictionary<AdType, AdParameter>>();

    private SdkParameter GetSDK(AdPlatform platform)
    {
        if (m_adParameters.ContainsKey(platform))
        {
            return m_sdkParameters[platform];
        }
        return null;
    }

    #region AD回调接口
    public event Action<AdPlatform> OnInitSuccess;
    private void InitCallback(string result)
    {

        // Expects "platform|action|message". For example, "heyzap|10000|ok" marks heyzap
        // initialized and requests its loads. Action codes other than the two below are ignored. A
        // platform never passed to SetAppId throws KeyNotFoundException on the indexer.
        var splig = result.Split(new char[] { '|' });
        Debug.Log(result);
        AdPlatform sdk = (AdPlatform)Enum.Parse(typeof(AdPlatform), splig[0]);
        string action = splig[1];
        string message = splig[2];
        switch (action)
        {
            //Init Success 初始化成功
            case "10000":
                m_sdkParameters[sdk].hasinit = true;
                OnSdkInitSuccess(sdk);
                break;
            //Init Failed 初始化失败
            case "10001":
                m_sdkParameters[sdk].hasinit = false;
                OnSdkInitFailed(sdk);
                break;
        }
    }

    /// <summary>
    /// sdk初始化失败
    /// </summary>
    public event Action<AdPlatform> OnInitError;
    /// <summary>
    /// 加载广告成功回调
    /// </summary>
    public event Action<AdPlatform, AdType, string > OnLoaded;

    /// <summary>
    /// 广告播放回调
    /// </summary>
    public event Action<AdPlatform, AdType, string > OnPlayed;

    /// <summary>
    /// 加载广告错误回调
    /// </summary>
    public event Action<AdPlatform, AdType, string > OnError;

    /// <summary>
    /// 广告放弃回调
    /// </summary>
    public event Action<AdPlatform, AdType, string > OnCancel;

    /// <summary>
    /// 广告被点击回调
    /// </summary>
    public event Action<AdPlatform, AdType, string > OnClick;

    /// <summary>
    /// 广告奖励回调
    /// </summary>
    public event Action<AdPlatform, AdType, string > OnReward;

    /// <summary>
    /// 广告状态变化回调
    /// </summary>
    public event Action<AdPlatform, AdType, AdState, string > OnStateChange;

    /// <summary>
    /// 广告消息回调 
    /// 
    /// </summary>
    private void AdCallback(string result)
    {
        // Expects "platform|typeNumber|action|id". For example, "heyzap|2|10002|v1" marks Video id
        // v1 Loaded and raises OnLoaded. Parsing happens before the try, so a malformed platform
        // name or a message with too few fields throws out of this method.
        var splig = result.Split(new char[] { '|' });
        Debug.Log(result);
        AdPlatform sdk = (AdPlatform)Enum.Parse(typeof(AdPlatform), splig[0]);
        AdType type = (AdType)splig[1].ToInt();
        string action = splig[2];
        string id = splig[3];
        // Processing continues after this log. SetAdState then falls back to the first registered
        // id of the type.
        if (string.IsNullOrEmpty(id))
        {
            Debug.Log("sdk " + sdk + " 的" + type + " 消息没有传递回调id!");
        }
        // Catches anything thrown below, including a missing platform key in m_adParameters and
        // exceptions from event handlers, and logs the platform and type.
        try
        {
            if (m_adParameters[sdk].ContainsKey(type))
            {
                //Load Success 加载成功
                if (action.Equals("10002"))
                {
                    // Load results are applied for any registered id, whether or not that id was
                    // ever shown.
                    m_adParameters[sdk][type].SetAdState(AdState.Loaded, id);
                    OnAdLoaded(sdk, type, id);
                }
                //Load Failed 加载失败
                else if (action.Equals("10006"))
                {
                    m_adParameters[sdk][type].SetAdState(AdState.Error, id);
                    OnAdError(sdk, type, id);
                }
                else
                {
                    // Stays empty until the matching Show method has run, so click, show, cancel
                    // and reward messages that arrive before any show, or for a different id, are
                    // dropped.
                    string requestid = string.Empty;
                    if (type == AdType.Insert)
                    {
                        requestid = m_adParameters[sdk][type].requestingInsertId;
                    }
                    else if (type == AdType.Video)
                    {
                        requestid = m_adParameters[sdk][type].reuqestVideoId;
                    }
                    else if (type == AdType.Banner)
                    {
                        requestid = m_adParameters[sdk][type].requestBannerId;
                    }
                    else if (type == AdType.Native)
                    {
                        requestid = m_adParameters[sdk][type].requestNativeId;
                    }

                    if (!string.IsNullOrEmpty(requestid) && requestid.Equals(id))
                    {
                        Debug.Log("requestid:" + requestid + " id:" + id);
                        switch (action)
                        {
                            //Click 点击
                            case "10003":
                                OnAdClick(sdk, type, id);
                                break;
                            //Show 播放
                            case "10004":
                                OnAdPlayed(sdk, type, id);
                                break;
                            //Cancel 取消
                            case "10005":
                                OnAdCancel(sdk, type, id);
                                break;
                            //reward 奖励
                            case "10007":
                                OnAdReward(sdk, type, id);
                                break;
                        }
                    }

                }
            }
            else
            {
                // Reached when the plugin reports a type that has no ids registered for this
                // platform. It is only logged.
                Debug.Log("sdk:" + sdk + "自动初始化了" + type);
            }

        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Debug.LogError("sdk:"+sdk.ToString()+" adtype:"+type);
        }
    }

    /// <summary>
    /// SDK初始化失败
    /// </summary>
    private void OnSdkInitFailed(AdPlatform sdk)
    {
        // Nothing retries here. hasinit stays false, so GetPriority skips this platform.
        Debug.Log(sdk + " init failed!");
        if (OnInitError != null)
        {
            OnInitError(sdk);
        }
    }

    /// <summary>
    /// SDK初始化成功
    /// </summary>
    private void OnSdkInitSuccess(AdPlatform sdk)
    {
        // Loads are requested before the handlers run, so handlers already see Requesting states.
        // LoadAd skips types with no registered ids.
        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LandeTroNewAds:" + sdk + ":InitSuccess");
        Debug.Log(sdk + " init success try load ads!");
        LoadAd(sdk, AdType.Banner);
        LoadAd(sdk, AdType.Insert);
        LoadAd(sdk, AdType.Native);
        LoadAd(sdk,AdType.Video);

        if (OnInitSuccess != null)
        {
            OnInitSuccess(sdk);
        }
    }

    /// <summary>
    /// 广告加载成功
    /// </summary>
    private void OnAdLoaded(AdPlatform sdk, AdType type, string id)
    {

        Debug.Log(sdk + " " + type.ToString() + " loaded! " + id);
        // A successful load restores the full retry budget. After a reset, errors 1 through 19
        // each trigger another load and the 20th stops retrying.
        m_adParameters[sdk][type].errorCount = 0;
        if (OnLoaded != null)
        {
            OnLoaded(sdk, type, id);
        }
        
    }
    /// <summary>
    /// 广告播放
    /// </summary>
    private void OnAdPlayed(AdPlatform sdk, AdType type, string id)
    {
        // Only ShowInterstitialAd stores this callback. It runs on the first matching show message
        // and is then cleared, so a repeated message can't call it twice.
        if (m_adParameters[sdk][type].insertCallback!=null)
        {
            m_adParameters[sdk][type].insertCallback();
            m_adParameters[sdk][type].insertCallback = null;
        }
        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LandeTroNewAds:" + sdk + ":Played_" + type+":"+id);
        Debug.Log(sdk + " " + type.ToString() + " played!"+id);
        if (OnPlayed != null)
        {
            OnPlayed(sdk, type,id);
        }
    }

    /// <summary>
    /// 广告加载失败
    /// </summary>
    private void OnAdError(AdPlatform sdk, AdType type,string id)
    {
        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LandeTroNewAds:" + sdk + ":Error_" + type+":"+id);
        Debug.Log(sdk + " " + type.ToString() + " error!"+id);
        // The count is raised before the check. AdCallback has already set this id to Error, so
        // the retrying LoadAd isn't held back by the 30-second wait for it. The retry also
        // re-requests every other id of the type that isn't Loaded or still within its 30-second
        // wait.
        m_adParameters[sdk][type].errorCount++;
        if (m_adParameters[sdk][type].errorCount<20)
        {
            LoadAd(sdk, type);
        }
        
        if (OnError!=null)
        {
            OnError(sdk, type, id);
        }
    }

    /// <summary>
    /// 广告取消
    /// </summary>
    private void OnAdCancel(AdPlatform sdk, AdType type, string id)
    {
        // A cancel lowers the pop count and resets the pop time on both the platform-level rule
        // for this type and the rule of the cancelled id.
        m_sdkParameters[sdk].Rule.ReducePopCount(type);
        m_sdkParameters[sdk].Rule.SetPopTime(type);
        m_sdkParameters[sdk].Rule.Dump();

        var p = m_adParameters[sdk][type].Ids.FirstOrDefault(p1 => p1.id == id);
        if (p != null)
        {
            p.Rule.SetPopTime();
            p.Rule.ReducePopCount();
            p.Rule.Dump();
        }

        Debug.Log(sdk + " " + type + " cancel!" + id);
        // Cancel is neither Loaded nor Requesting, so the LoadAd at the end requests a fresh ad
        // for this id straight away.
        m_adParameters[sdk][type].SetAdState(AdState.Cancel, id);
        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LandeTroNewAds:" + sdk + ":Cancel_" + type + ":" + id);
        if (OnCancel!=null)
        {
            OnCancel(sdk, type, id);
        }
        LoadAd(sdk, type);
    }

    /// <summary>
    /// 广告点击
    /// </summary>
    private void OnAdClick(AdPlatform sdk, AdType type, string id)
    {
        // Only logs, records an analytics event and raises OnClick. The ad's state is not changed.
        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LandeTroNewAds:" + sdk + ":Clicked_" + type + ":" + id);
        Debug.Log(sdk + " " + type.ToString() + " clicked!");
        if (OnClick!=null)
        {
            OnClick(sdk, type, id);
        }
    }

    private void OnAdReward(AdPlatform sdk, AdType type, string id)
    {
        // ShowVideoAd stores this callback and it runs only here, once, on a matching reward
        // message. If a shown video never sends a reward, the callback stays stored until the next
        // successful ShowVideoAd replaces it.
        if (m_adParameters[sdk][type].videoCallback!=null)
        {
            m_adParameters[sdk][type].videoCallback();
            m_adParameters[sdk][type].videoCallback = null;
        }
        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LandeTroNewAds:" + sdk + ":Reward_" + type +":"+id);
        Debug.Log(sdk + " " + type.ToString() + " rewarded!");
        if (OnReward!=null)
        {
            OnReward(sdk,type,id);
        }
    }

    #endregion

    /// <summary>
    /// 指定SDK是否初始化
    /// </summary>
    public bool HasInited(AdPlatform sdk)
    {
        // Uses the indexer, so a platform never passed to SetAppId throws KeyNotFoundException.
        return m_sdkParameters[sdk].hasinit;
    }


    /// <summary>
    /// 按优先级取可用的ADSDK
    /// </summary>
    private AdPlatform GetPriority(AdType adtype,string id="")
    {
        // Walks m_sdklist in order and skips platforms that are unregistered or not initialized.
        // It returns the first platform whose chosen id (the first id when empty) is Loaded, and
        // calls LoadAd on each platform it passes over. For example, with [ledou, heyzap] where
        // ledou's video is Requesting and heyzap's is Loaded, ledou's LoadAd runs and heyzap is
        // returned.
        string canshuming = "Ads" + adtype.ToString();
        //新方法优先级直接取哪个方法可调用返回哪个方法
        List<AdPlatform> priorityAdPlatform = new List<AdPlatform>();
        AdPlatform ret = AdPlatform.none;
        //检查SDK初始化成功了多少个
        if (m_sdkParameters.Values.Count(p=>p.hasinit) == 0)
        {
            Debug.LogError("No adsdk init success please check it!");
            return ret;
        }
        priorityAdPlatform = m_sdklist;

        foreach (var item in priorityAdPlatform)
        {
            if (!m_sdkParameters.ContainsKey(item))
            {
                continue;
            }
            if (!m_sdkParameters[item].hasinit)
            {
                continue;
            }
            if (m_adParameters[item].ContainsKey(adtype))
            {
                if (m_adParameters[item][adtype].GetState(id) == AdState.Loaded)
                {
                    ret = item;
                    break;
                }
                else {
                    Debug.Log("GetPriority:" + item.ToString() +"  "+adtype.ToString()+"  "+m_adParameters[item][adtype].GetState(id).ToString());
                    LoadAd(item, adtype);
                }
            }
        }
        return ret;
    }


    /// <summary>
    /// 加载广告
    /// </summary>
    private void LoadAd(AdPlatform sdk, AdType adtype)
    {
        // Each id is handled on its own. A Requesting id younger than 30 seconds is skipped, and
        // an older one is reset and re-requested. For example, an id requested 20 s ago is left
        // alone, while one requested 45 s ago is requested again. Loaded ids are skipped. Every
        // other state is marked Requesting, stamped with the current time and requested.
        if (!m_sdkParameters.ContainsKey(sdk))
        {
            return;
        }
        if (!m_adParameters[sdk].ContainsKey(adtype))
        {
            return;
        }
        foreach (AdId id in m_adParameters[sdk][adtype].Ids)
        {
            if (id.state == AdState.Requesting)
            {
                if ((DateTime.Now - id.requestStartTime).TotalSeconds < 30)
                {
                    Debug.Log("广告日志:" + sdk.ToString() + "  " + adtype.ToString() + "  请求间隔小于30秒!");
                    continue;
                }
                Debug.Log("广告日志:" + sdk.ToString() + "  " + adtype.ToString() + " id:" + id.id + " 状态切为None!");
                id.state = AdState.None;
            }

            if (id.state == AdState.Loaded)
            {
                continue;
            }
            id.state = AdState.Requesting;
            id.requestStartTime = DateTime.Now;
            // The Banner and Native calls pass only the platform, so each non-Loaded id of those
            // types sends the same call. The Insert and Video calls pass the id.
            if (adtype == AdType.Banner)
            {
                m_plugin.CallStatic("LoadBanner", sdk.ToString());
            }
            else if (adtype == AdType.Insert)
            {
                m_plugin.CallStatic("LoadInterstitial", sdk.ToString(), id.id);
            }
            else if (adtype == AdType.Native)
            {
                m_plugin.CallStatic("LoadNative", sdk.ToString());
            }
            else if (adtype == AdType.Video)
            {
                m_plugin.CallStatic("LoadVideo", sdk.ToString(), id.id);
            }
        }
        

    }

    /// <summary>
    /// 指定广告类型是否是特定某个状态
    /// </summary>
    public bool FindState(AdType adtype, AdState state,string id="")
    {
        // Checks platforms in priority order. One whose rule fails is skipped. One whose rule
        // passes while the state is None gets a load request and is skipped. The result is true at
        // the first platform whose id is in the asked state. A platform that has this type but
        // lacks the given id ends the whole search with false.
        foreach (AdPlatform platform in m_sdklist)
        {
            if (m_adParameters.ContainsKey(platform))
            {
                if (m_adParameters[platform].ContainsKey(adtype))
                {
                    AdId parme;
                    if (string.IsNullOrEmpty(id))
                    {
                        parme = m_adParameters[platform][adtype].Ids.FirstOrDefault();
                    }
                    else {
                        parme = m_adParameters[platform][adtype].Ids.FirstOrDefault(p => p.id.Equals(id));
                    }

                    if (parme==null)
                    {
                        Debug.Log("找不到对应广告:" + id);
                        return false;
                    }

                    var adsState = parme.Rule.ConditionMatch();

                    if (adsState != AdsRuleState.Success)
                    {
                        continue;
                    }
                    else if (adsState == AdsRuleState.Success && parme.state == AdState.None)
                    {
                        LoadAd(platform, adtype);
                        continue;
                    }
                    

                    if (parme.state == state)
                    {
                        return true;
                    }
                    else {
                        Debug.Log(id + "的状态为:" + parme.state);
                        continue;
                    }
                }
            }
            
        }

        return false;
    }



    /// <summary>
    /// 指定广告类型是否是特定某个状态
    /// </summary>
    private bool FindState(AdPlatform platform,AdType adtype, AdState state, string id = "")
    {
        // Makes the same checks as the public overload on one platform, returning false wherever
        // that overload would move to the next platform.
        if (m_adParameters.ContainsKey(platform))
        {
            if (m_adParameters[platform].ContainsKey(adtype))
            {
                AdId parme;
                if (string.IsNullOrEmpty(id))
                {
                    parme = m_adParameters[platform][adtype].Ids.FirstOrDefault();
                }
                else
                {
                    parme = m_adParameters[platform][adtype].Ids.FirstOrDefault(p => p.id.Equals(id));
                }

                if (parme == null)
                {
                    Debug.Log("找不到对应广告:" + id);
                    return false;
                }

                var adsState = parme.Rule.ConditionMatch();

                if (adsState != AdsRuleState.Success)
                {
                    return false;
                }
                else if (adsState == AdsRuleState.Success && parme.state == AdState.None)
                {
                    LoadAd(platform, adtype);
                    return false;
                }
                    

                if (parme.state == state)
                {
                    return true;
                }
                else
                {
                    Debug.Log(id + "的状态为:" + parme.state);
                    return false;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// SDK初始化 
    /// </summary>
    public void Init()
    {
        // Runs only on Android, and only after at least one SetAppId and one SetAdvertisementId
        // call. Ids registered later are not sent to the plugin. If currentActivity is null,
        // m_plugin stays null and Init can be called again.
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        if (m_plugin == null)
        {
            if (m_sdklist.Count > 0)
            {
                if (m_sdkParameters.Count == 0)
                {
                    Debug.LogError("landetro ads need set appid please call TelviDor.Instance.SetAppId");
                    return;
                }
                if (m_adParameters.Count == 0)
                {
                    Debug.LogError("landetro ads need set advertisement id please call TelviDor.Instance.SetAdvertisementId");
                    return;
                }
                JArray config = new JArray();
                //构建SDK配置 并拼接成json 
                foreach (var sdk in m_sdklist)
                {
                    // A platform with an app id but no ad ids is left out of the JSON, but its
                    // InitStart analytics event is still recorded.
                    if (m_sdkParameters.ContainsKey(sdk) && m_adParameters.ContainsKey(sdk))
                    {
                        JObject sdkconfig = new JObject();
                        sdkconfig["appid"] = m_sdkParameters[sdk].appid;
                        sdkconfig["appkey"] = m_sdkParameters[sdk].appkey;
                        sdkconfig["sdk"] = sdk.ToString().ToLower();
                        sdkconfig["debug"] = ServerFlag.Instance.GetStringFlag("AdsDebug");
                        sdkconfig["deviceId"] = SystemInfo.deviceUniqueIdentifier;


                        // Each registered type becomes a key such as "video" holding its ids in
                        // registration order, for example "video": ["v1","v2"].
                        foreach (var type in m_adParameters[sdk].Keys)
                        {
                            JArray typeconfig = new JArray();
                            foreach (var id in m_adParameters[sdk][type].Ids)
                            {
                                typeconfig.Add(id.id);
                            }
                            sdkconfig[type.ToString().ToLower()] = typeconfig;
                        }
                        config.Add(sdkconfig);
                    }
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LandeTroNewAds:" +sdk+":InitStart");
                   
                }
                //调用SDK的初始化方法进行初始化操作
                    try
                    {
                    
                        AndroidJavaClass m_unityclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        AndroidJavaObject currentActivity = m_unityclass.GetStatic<AndroidJavaObject>("currentActivity");
                        if (currentActivity != null)
                        {
                            m_plugin = new AndroidJavaClass("com.landetro.ads.ADManager");
                            m_plugin.CallStatic("Init", currentActivity, config.ToString(Formatting.None));
                        }
                        else
                        {
                            Debug.LogError("TelviDor Init Error! currentActivity = null");
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("TelviDor Init Error!" + e.Message);
                    }
            }
            else
            {
                Debug.LogWarning("landetro ads is not open!");
            }

        }
        else
        {
            Debug.LogError("landetro ads has inited!");
        }
        
    }

	/// <summary>
	/// 设置广告id
	/// </summary>
	/// <param name="sdk">Sdk.</param>
	/// <param name="type">Type.</param>
	/// <param name="list">List.</param>
    public void SetAdvertisementId(AdPlatform sdk, AdType type, List<string> list,bool openRule=false)
    {
        // A null or empty list is ignored. Only the first call for a given platform and type takes
        // effect; later calls are ignored. SetAppId must come first for the platform, because each
        // id's rule is built with the platform rule as its parent, and a missing platform throws.
        // Duplicate ids are both stored, but lookups by id find the first one.
        if (list==null)
        {
            return;
        }
        if (list.Count == 0)
        {
            return;
        }
        if (!m_adParameters.ContainsKey(sdk))
        {
            m_adParameters.Add(sdk, new Dictionary<AdType, AdParameter>());
        }
        if (!m_adParameters[sdk].ContainsKey(type))
        {
            List<AdId> ids = new List<AdId>();
            Debug.Log("sdk:" + sdk + " adtype:" + type + list.Count+"个广告id");
            foreach (var id in list)
            {
                ids.Add(new AdId() { id = id ,Rule= RuleFactory.CreateADSRule(m_sdkParameters[sdk].Rule, sdk, type, id, openRule) });
            }
            m_adParameters[sdk].Add(type, new AdParameter() { Ids = ids, type = type });
        }
    }

    /// <summary>
    /// 初始化sdk
    /// </summary>
    /// <param name="appId"></param>
    /// <param name="appkey"></param>
    public void SetAppId(AdPlatform sdk, string appId, string appkey = "",bool openRule=false)
    {
        // The first call for a platform appends it to m_sdklist and so fixes its priority. Repeat
        // calls keep the first app id, key and rule.
        if (m_sdklist==null||m_sdklist.Count == 0)
        {
            m_sdklist = new List<AdPlatform>() { sdk };
        }
        else if(!m_sdklist.Contains(sdk)){
            m_sdklist.Add(sdk);
        }
        if (!m_sdkParameters.ContainsKey(sdk))
        {
            m_sdkParameters.Add(sdk, new SdkParameter
            {
                platform = sdk,
                appid = appId,
                appkey = appkey,
                hasinit = false,
                Rule = RuleFactory.CreateSDKRule(sdk, appId, openRule),
            }); 
        }
    }

	/// <summary>
	/// 根据插屏规则展示插屏
	/// </summary>
	/// <param name="insertId">Insert identifier.</param>
	/// <param name="callback">Callback.</param>
    public void ShowInterstitialAd(string insertId="",Action callback=null)
    {
        // The "actionInter" config must be "1"; otherwise the callback runs at once and nothing is
        // shown. On a successful show the callback is held until the matching show message reaches
        // OnAdPlayed. Every path below that doesn't show runs it at once.
        var action = ServerFlag.Instance.GetConfigByName("actionInter");
        if (action==null || action.ToString() != "1")
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }
        AdPlatform platform = AdPlatform.none;
        
        AdId ad = null;
        AdsRuleState adsRule = AdsRuleState.Closed;
        // GetPriority already found a Loaded id. FindState then also requires the id's rule to
        // pass on that platform, and the rule is checked a third time below before showing.
        if ((platform = GetPriority(AdType.Insert,insertId))!=AdPlatform.none)
        {
            if (FindState(platform,AdType.Insert, AdState.Loaded, insertId))
            {
                if (String.IsNullOrEmpty(insertId))
                {
                    ad = m_adParameters[platform][AdType.Insert].Ids.FirstOrDefault();
                }
                else
                {
                    if (m_adParameters[platform].ContainsKey(AdType.Insert))
                    {
                        ad = m_adParameters[platform][AdType.Insert].Ids.FirstOrDefault(p => p.id == insertId);
                    }
                    else
                    {
                        Debug.LogError("ShowInterstitialAd find id :" + insertId + " is null!");
                        return;
                    }
                }
                    
                // adsRule keeps its Closed default when no ad was found, and that value is what
                // gets logged below.
                if (ad!=null && (adsRule=ad.Rule.ConditionMatch()) == AdsRuleState.Success)
                {
                    m_adParameters[platform][AdType.Insert].insertCallback = callback;
                    // Recording the shown id is what lets AdCallback accept this interstitial's
                    // click, show and cancel messages.
                    m_adParameters[platform][AdType.Insert].requestingInsertId = ad.id;
                    Debug.Log("Show Insert Ad:"+ad.id+" Platform:"+platform);
                    m_plugin.CallStatic("ShowInterstitial", platform.ToString(),ad.id);
                    return;
                }
                else {
                    Debug.Log("Insert Ad Rule: "+ AdsRuleStateHelper.ExchangeDesc( adsRule));
                }
                
            }
        }
        if (callback!=null)
        {
            callback();
        }
    }

    /// <summary>
    /// 根据优先级,展示Banner广告
    /// </summary>
    public void ShowBannerAd() {
        // Gated by the "actionBanner" config, with no rule check. Banner loads and shows are per
        // platform, so the first banner id is recorded and AdCallback matches banner messages
        // against it.
        var action = ServerFlag.Instance.GetConfigByName("actionBanner");
        if (action == null || action.ToString() != "1")
        {
            return;
        }
        AdPlatform platform = AdPlatform.none;
        if ((platform = GetPriority(AdType.Banner)) != AdPlatform.none)
        {
            m_adParameters[platform][AdType.Banner].requestBannerId = m_adParameters[platform][AdType.Banner].Ids.FirstOrDefault().id;
            m_plugin.CallStatic("ShowBanner", platform.ToString());
        }
    }

	/// <summary>
	///  关闭所有的banner广告
	/// </summary>
    public void HideBannerAd() {
        if (m_plugin == null)
        {
            return;
        }
        // Sends HideBanner to every platform that has an app id, whether or not it initialized or
        // showed a banner.
        foreach (var item in m_sdkParameters.Keys)
        {
            m_plugin.CallStatic("HideBanner", item.ToString());
        }
    }

    /// <summary>
    /// 按指定视频Id播放视频
    /// </summary>
    /// <param name="videoId">Video identifier.</param>
    /// <param name="callback">Callback.</param>
    public void ShowVideoAd(string videoId="",Action callback=null) {
        //icon为空时不请求
        if (ServerFlag.Instance.GetStringFlag(Consts.Experiment_VideoIcon) == "0")
        {
            // With the flag at "0", the callback runs at once and no video is shown.
            if (callback != null)
            {
                callback.Invoke();
                return;
            }else
                return;
            
        }

        AdPlatform platform = AdPlatform.none;
        AdId ad = null;
        // The video callback is stored for OnAdReward rather than run on show. The plugin's
        // ShowRewardVideo gets only the platform, so reuqestVideoId decides which id's messages
        // are accepted. For example, after ShowVideoAd("v2"), a reward message for v1 is ignored.
        if ((platform = GetPriority(AdType.Video,videoId))!=AdPlatform.none)
        {
            if (FindState(platform,AdType.Video, AdState.Loaded, videoId))
            {
                if (String.IsNullOrEmpty(videoId))
                {
                    ad = m_adParameters[platform][AdType.Video].Ids.FirstOrDefault();
                }
                else
                {
                    if (m_adParameters[platform].ContainsKey(AdType.Video))
                    {
                        ad = m_adParameters[platform][AdType.Video].Ids.FirstOrDefault(p => p.id == videoId);
                    }
                }
                if (ad != null && ad.Rule.ConditionMatch() == AdsRuleState.Success)
                {
                    m_adParameters[platform][AdType.Video].videoCallback = callback;
                    m_adParameters[platform][AdType.Video].reuqestVideoId = ad.id;
                    Debug.Log("Show Video Ad:" + ad.id);
                    m_plugin.CallStatic("ShowRewardVideo", platform.ToString());
                    return;
                }

            }
        }
        // Every path that doesn't show a video ends here and runs the callback at once.
        Debug.Log("Video play Failed!" + videoId);
        
        if (callback!=null)
        {
            callback();
        }
    }


    /// <summary>
    /// 适配不同项目中加载广告的方式
    /// </summary>
    public bool TestAD(AdPlatform platform,AdType adtype)
    {
        // Checks only the first id of the type on one platform, with no config gate. Shows made
        // here don't record a request id, so AdCallback drops their click, show, cancel and reward
        // messages unless an earlier Show already recorded the same id. When the ad isn't shown, a
        // load is requested and the result is false.
        if (FindState(platform, adtype , AdState.Loaded,string.Empty))
        {
            if (adtype == AdType.Banner)
            {
                m_plugin.CallStatic("ShowBanner", platform.ToString());
            }
            else if (adtype == AdType.Insert)
            {
                m_plugin.CallStatic("ShowInterstitial", platform.ToString());
            }
            else if (adtype == AdType.Native)
            {
                m_plugin.CallStatic("ShowNative", platform.ToString());
            }
            else if (adtype == AdType.Video)
            {
                m_plugin.CallStatic("ShowRewardVideo", platform.ToString());
            }
            return true;
        }
        LoadAd(platform, adtype);
        return false;
    }

    /// <summary>
    /// 适配不同项目中加载原声广告的方式
    /// </summary>
    public void ShowNativeAd() {
        // There is no config gate or rule check here. The first native id is recorded so that
        // AdCallback accepts messages for it.
        AdPlatform platform = AdPlatform.none;
        if ((platform = GetPriority(AdType.Native)) != AdPlatform.none)
        {
            m_adParameters[platform][AdType.Native].requestNativeId = m_adParameters[platform][AdType.Native].Ids.FirstOrDefault().id;
            m_plugin.CallStatic("ShowNative", platform.ToString());
        }
    }

    /// <summary>
    /// 尝试隐藏原声广告
    /// </summary>
    public void HideNativeAd() {
        if (m_plugin == null)
        {
            return;
        }
        // Sends HideNative to every platform that has an app id.
        foreach (var item in m_sdkParameters.Keys)
        {
            m_plugin.CallStatic("HideNative", item.ToString());
        }
    }

    /// <summary>
    /// Each of these lifecycle forwarders does nothing until Init has created the plugin class, and
    /// then passes the call on by its name.
    /// </summary>
    public void onPause() {
        if (m_plugin == null)
        {
            return;
        }
        m_plugin.CallStatic("onPause");
    }
    public void onResume() {
        if (m_plugin == null)
        {
            return;
        }
        m_plugin.CallStatic("onResume");
    }

    public void onDestory() {
        if (m_plugin == null)
        {
            return;
        }
        m_plugin.CallStatic("onDestory");
    }

    /// <summary>
    /// 记录json
    /// </summary>
    public void Dump() {
        // Logs one "Type    State" line per id under a header for each platform, in registration
        // order. Platforms that lack either an app id or ad ids are left out.
        StringBuilder json = new StringBuilder();
        json.AppendLine(string.Empty);
        foreach (var sdk in m_sdklist)
        {
            if (m_sdkParameters.ContainsKey(sdk)&& m_adParameters.ContainsKey(sdk))
            {
                json.AppendLine("-------------"+sdk.ToString()+"--------------");
                foreach (var item in m_adParameters[sdk])
                {
                    foreach (var p in item.Value.Ids)
                    {
                        json.AppendLine(item.Value.type.ToString() +"    "+ p.state.ToString());
                    }
                }
            }
        }
        json.AppendLine(string.Empty);
        Debug.Log(json.ToString());
    }

    /// <summary>
    /// Searches every platform and type for the id and returns null when nothing matches. If the
    /// same id is registered in several places, the first match in dictionary enumeration order
    /// wins.
    /// </summary>
    public AdsRule GetAdsRule(string id) {
        foreach (var platform in m_sdkParameters.Keys)
        {
            foreach (var item in m_adParameters[platform].Values)
            {
                var r = item.Ids.FirstOrDefault(p => p.id == id);
                if (r != null)
                {
                    return r.Rule;
                }
            }
        }
        return null;
    }
    
}

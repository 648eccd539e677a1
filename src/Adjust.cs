/*
 * Wraps Android Java tracking calls through JNI for one shared instance built by the static
 * constructor. onCreate must run first: it loads the Java class into _plugin, builds a config from
 * GameEnviroment.Instance (app id plus production or sandbox mode), starts the SDK and resumes it.
 * The tracking, pause and resume methods then call static Java methods on that cached class. Every
 * public method returns at once off Android, and Java or JNI exceptions are logged rather than
 * thrown.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Adjust
{
	public static Adjust Instance;

	static Adjust ()
	{
		if (Instance == null) {
			Instance = new Adjust ();
		} else {
			throw new System.Exception ("init adjust error!");
		}
	}

	/// <summary>
	/// Stays null until onCreate succeeds; the other methods use it without a null check, so
	/// calling them earlier ends in an exception that their catch logs.
	/// </summary>
	private AndroidJavaClass _plugin;

	public void onCreate ()
	{
		if (Application.platform != RuntimePlatform.Android)
      return;
        // A repeated call keeps the existing class and does not create or start the SDK again.
        if (_plugin != null)
            return;

        try
        {
            _plugin = new AndroidJavaClass("com.adjust.sdk.Adjust");
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            // AdjustProductionMode true selects "production", false selects "sandbox".
            string envString=GameEnviroment.Instance.AdjustProductionMode?"production":"sandbox";
            AndroidJavaObject config=new AndroidJavaObject ("com.adjust.sdk.AdjustConfig", activity, GameEnviroment.Instance.AdjustId, envString, true);
            
            AndroidJavaClass logLevelAdust=new AndroidJavaClass ("com.adjust.sdk.LogLevel");
            AndroidJavaObject logLevelVerbose=logLevelAdust.GetStatic<AndroidJavaObject> ("VERBOSE");
            config.Call ("setLogLevel", logLevelVerbose);
            _plugin.CallStatic ("onCreate", config);
            // Leaves the SDK in the resumed state; later onPause and onResume calls toggle it.
            _plugin.CallStatic ("onResume");
		} catch (Exception e) {
            Debug.LogError(e);
		}
	}

    void runOnUiThread()
    {
    }
    public void TrackEvent(string code)
    {
		if (Application.platform != RuntimePlatform.Android)
			return;
        try
        {
			
            AndroidJavaObject eventIns = new AndroidJavaObject("com.adjust.sdk.AdjustEvent", code);
			_plugin.CallStatic("trackEvent",eventIns);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    public void TrackRevenue(string code,float price)
    {
		if (Application.platform != RuntimePlatform.Android)
			return;
        try
        {
			AndroidJavaObject eventIns = new AndroidJavaObject ("com.adjust.sdk.AdjustEvent", code);
			// The float price is widened to double and always tagged as USD, whatever
			// GameEnviroment.Currency holds.
			eventIns.Call ("setRevenue", (double)price,"USD");
			_plugin.CallStatic ("trackEvent",eventIns);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

	public void onPause ()
	{
		if (Application.platform != RuntimePlatform.Android)
		return;
        try
        {
            _plugin.CallStatic("onPause");
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
	}

	public void onResume ()
	{
		if (Application.platform != RuntimePlatform.Android)
      return;
        try
        {
            _plugin.CallStatic("onResume");
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
	}
}

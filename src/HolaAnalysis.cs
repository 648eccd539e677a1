/*
 * Forwards analytics, login and payment-logging calls to Java classes through JNI from one shared
 * instance made by the static constructor. onCreate caches the four Java classes in static fields
 * and stores the open id that the analytics class returns. Each later call returns quietly off
 * Android or while the class it needs is still null, so calls made before onCreate are dropped.
 * trackRichEvent turns a string dictionary into a Java HashMap before logging it.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HolaAnalysis
{
	public static HolaAnalysis Instance;

	static HolaAnalysis ()
	{
		if (Instance == null) {
			Instance = new HolaAnalysis ();
		} else {
			throw new System.Exception ("重复的单例");
		}
	}


	private static AndroidJavaObject m_plugin;
	private static AndroidJavaClass m_login;
	private static AndroidJavaClass m_payment;
	private static AndroidJavaClass m_upltvPlugin;

	/// <summary>
	/// Filled by onCreate from getOpenId; stays null on other platforms and before onCreate.
	/// </summary>
	public string openId;

	public void onCreate ()
	{
		if(Application.platform != RuntimePlatform.Android)
			return;
		// Returning here stops a repeated onCreate from reloading the classes or fetching openId
		// again.
		if (m_plugin != null)
			return;
		m_plugin = new AndroidJavaClass ("com.hola.sdk.HolaAnalysis");
		m_login = new AndroidJavaClass("com.hola.account.HolaLogin");
		m_payment = new AndroidJavaClass("com.hola.pay.HolaPay");
		m_upltvPlugin = new AndroidJavaClass ("com.up.ads.UPAdsSdk");

		this.openId=m_plugin.CallStatic<string>("getOpenId", new object[0]);
	}

	public void trackRichEvent (string eventName, Dictionary<string,string>eventValues)
	{
		if(Application.platform != RuntimePlatform.Android)
			return;
		if (m_plugin == null)
			return;
		// Keys and values become java.lang.String entries so the Java log method receives a
		// HashMap instead of a managed object.
		var map = ConvertHashMap (eventValues);
		m_plugin.CallStatic("log", new object[]{ eventName, map });
	}

	public void trackString (string eventName, string eventValues)
	{
		if(Application.platform != RuntimePlatform.Android)
			return;
		if (m_plugin == null)
			return;

		m_plugin.CallStatic ("log", new object[]{ eventName, eventValues });
	}


	public void track (string eventName)
	{
		if(Application.platform != RuntimePlatform.Android)
			return;
		if (m_plugin == null)
			return;
		m_plugin.CallStatic("log", new object[]{ eventName });
	}

	public void trackCount (string eventName)
	{
		if(Application.platform != RuntimePlatform.Android)
			return;
		if (m_plugin == null)
			return;
		m_plugin.CallStatic("count", new object[]{ eventName });
	}

    public void guestLogin(string userid) {
		if(Application.platform != RuntimePlatform.Android)
			return;
        if(m_login == null)
            return;
        m_login.CallStatic("guestLogin", new object[] { userid });
    }


    public void facebookLogin(string userid,string fbid, string fbtoken)
    {
		if(Application.platform != RuntimePlatform.Android)
			return;
        if(m_login == null)
            return;
        m_login.CallStatic("facebookLogin", new object[] { userid, fbid, fbtoken });
    }

    public void logPayment(string userid, string resultJson, string purchaseSignature)
    {
		if(Application.platform != RuntimePlatform.Android)
			return;
        if(m_payment == null)
            return;
        bool res = m_payment.CallStatic<bool>("logPayment", new object[] { userid, resultJson, purchaseSignature });
    }

    /// <summary>
    /// Looks up HashMap.put once by its JNI signature and reuses that method id and one two-slot
    /// argument array for every entry, calling put directly through AndroidJNI. Each key and value
    /// is wrapped in a java.lang.String and disposed right after its put; the returned map itself
    /// is not disposed here, so its Java reference belongs to the caller.
    /// </summary>
    private static AndroidJavaObject ConvertHashMap(Dictionary<string, string> dict)
    {
        AndroidJavaObject jsonObj = new AndroidJavaObject("java.util.HashMap", new object[0]);
        IntPtr methodID = AndroidJNIHelper.GetMethodID(jsonObj.GetRawClass(), "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
        object[] args = new object[2];
        foreach (KeyValuePair<string, string> kvp in dict)
        {
            using (AndroidJavaObject jKey = new AndroidJavaObject("java.lang.String", new object[] { kvp.Key }))
            {
                using (AndroidJavaObject jValue = new AndroidJavaObject("java.lang.String", new object[] { kvp.Value }))
                {
                    args[0] = jKey;
                    args[1] = jValue;
                    // CreateJNIArgArray converts the current key and value into JNI values before
                    // the using blocks dispose their wrappers.
                    AndroidJNI.CallObjectMethod(jsonObj.GetRawObject(), methodID, AndroidJNIHelper.CreateJNIArgArray(args));
                }
            }
        }
        return jsonObj;
    }


}

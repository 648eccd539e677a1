/*
 * Holds the cloud connection settings on a Unity component, resolves the server base URL from the
 * server type and site code, and writes the outcome of each request to the log. The constructor
 * publishes the component as the static Instance, and Awake then fills Url when it is empty and
 * loads Token from DB. Log reads a CloudRequestState and picks the message and log level from its
 * response code and request state, showing the token only as a mask.
 */
using UnityEngine;
using System;
using BestHTTP;

public class CloudInitializing : MonoBehaviour
{
	public static CloudInitializing Instance;
	public string AppID;
	public string AppKey;
	public string Site;//数据中心 cn:{中国} us:{美国} jp:{日本} 
	public string Url;
	public string Token;
	public bool IsDebug;
	
	public CloudServerType ServerType = CloudServerType.Kii;

	/// <summary>
	/// Stands in for the token in every log line: "***" when a token is set, otherwise empty, so
	/// the real value is never written out.
	/// </summary>
	private string LogToken
	{
		get { return string.IsNullOrEmpty(Token) ? string.Empty : "***"; }
	}

	public CloudInitializing()
	{
		// Set in the constructor, so Instance refers to the most recently constructed component
		// even before Awake runs.
		Instance = this;
	}
	
	void Awake()
	{
		if (string.IsNullOrEmpty(Url)) // a Url set beforehand (the host's or a test's setting) wins over the fixed addresses
			Url = GetUrlByServerType(ServerType);
		// This assignment replaces any Token already set on the component with the value stored
		// under "kiitoken".
		Token=DB.GetString("kiitoken");
	}

	public string GetUrlByServerType(CloudServerType type)
	{
		if(type == CloudServerType.Kii)
		{
			// The site code is lowercased first, so "US" and "us" both match.
			switch( Site.ToLower() )
			{
			case "cn" : return "https://api-cn2.kii.com";
			case "cn3" : return "https://api-cn3.kii.com";
			case "us" : return "https://api.kii.com";
			case "jp" : return "https://api-jp.kii.com";
			case "sg" : return "https://api-sg.kii.com";
			}
		}
		else
		{
			// Every server type other than Kii maps the cn and cn3 sites to one address and us, jp
			// and sg to another.
			switch( Site.ToLower() )
			{
			case "cn" :
			case "cn3" : return "http://203.0.113.10:88";
				
			case "us" :
			case "jp" :
			case "sg" : return "http://203.0.113.20:89";
				
			}
		}
		// An unmatched site returns an empty string, so Awake leaves Url empty.
		return string.Empty;
	}
	
	public void Log(CloudRequestState cloudState)
	{
		
		// A response code of -1 is checked before the request state, so a failed connection gets
		// only this one warning.
		if (cloudState.ResponseCode == -1) {
			CloudLog.LogWarning("[Cloud] can't connect server!");
		}else{
			switch (cloudState.State){
			case HTTPRequestStates.Aborted:{	
				CloudLog.LogWarning("[Cloud] "+ DateTime.UtcNow.ToString()+" token = "+LogToken+"  " 
					+cloudState.Message+"  "+cloudState.Method+" code:"+cloudState .ResponseCode +"  "+cloudState .Url +"\r\n request cancel!");
			}break;
			case HTTPRequestStates.ConnectionTimedOut:{
				CloudLog.LogWarning("[Cloud] " + DateTime.UtcNow.ToString()+" token = "+LogToken+"  " 
					+cloudState.Message+"  "+cloudState.Method+" code:"+cloudState .ResponseCode +"  "+cloudState .Url+"\r\n connect to server timeout!");
				
			}break;
			case HTTPRequestStates.Error:{
				CloudLog.LogWarning("[Cloud] "+ DateTime.UtcNow.ToString()+"token = "+LogToken+"  "
					+cloudState.Message+"  "+cloudState.Method+" code:"+cloudState .ResponseCode +"  "+cloudState .Url +"\r\n request error!");
			}break;
			case HTTPRequestStates.Finished:{
				// A successful request is logged at normal level with both the request data and
				// the response text.
				if(cloudState.ResponseSuccess){
					CloudLog.Log("[Cloud] "+ DateTime.UtcNow.ToString()+"token = "+LogToken+"  "
						+cloudState.Method+" code:"+cloudState .ResponseCode +"  "+cloudState .Url +"\r\n"
						+ cloudState.RequestData+"\r\nResponse\r\n"+cloudState.DataText);
				}else{
					// Failed responses with code 404 or 409 produce no log line; any other failure
					// code logs the message, the response body and the request data.
					if(cloudState .ResponseCode != 409 && cloudState.ResponseCode != 404)
					{
						CloudLog.Log("[Cloud] " + DateTime.UtcNow.ToString()+"token = "+LogToken+"  " +cloudState.Message+" code:"+cloudState .ResponseCode 
						            +"  "+cloudState.Method+" "+cloudState .Url +"\r\n server response faile! server code:"+cloudState .ResponseCode +"\r\n"
						             +cloudState.DataText+"\r\n"+ cloudState.RequestData);
					}
				}
				
			}break;
			case HTTPRequestStates.TimedOut:{
				CloudLog.LogWarning("[Cloud] "+ DateTime.UtcNow.ToString()+"token = "+LogToken+"  " +cloudState.Message+" code:"+cloudState .ResponseCode+"  "
					+cloudState.Method+" "+cloudState .Url +"\r\n request timeout!");
			}break;
			}
		}
	}
}

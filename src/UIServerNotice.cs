/*
 * Shows pending server notices one at a time in a popup. ShowNotice takes the first unread notice
 * and marks it read, then saves the whole notice list as gzip-compressed JSON under
 * "ServerNotice". It pops the window up if it is hidden. The OK button opens a URL, opens the coin
 * store or closes the popup. After a URL or store action, m_hasNext is set if unread notices
 * remain, and the next OnUpdate calls ShowNotice for the following notice.
 */
using System;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

public class UIServerNotice : UIWindow
{
	/// <summary>
	/// Deferred request to show the next notice; OnUpdate consumes it once and resets it.
	/// </summary>
	bool m_hasNext;
	NoticeItem m_notice;
	
	public override void OnCreate ()
	{
		base.OnCreate ();
		
		AddChildComponentMouseClick("CloseBtn", ()=>{
			LoginState.Instance.ClosePopUpWindow();
		});
	}
	
	public void ShowNotice()
	{
		m_notice = CloudStore.Instance.LocalNotice.FirstOrDefault(p => !p.IsRead);
		m_notice.IsRead = true;
		this.GetChildComponent<UILabel>("MessageLabel").text = m_notice.DialogContent;
		AddChildComponentMouseClick("OKBtn", () => 
		{
			if (m_notice.OKType == "url")
			{
				Application.OpenURL(m_notice.OKContent);
				if(CloudStore.Instance.LocalNotice.Count(p => !p.IsRead) > 0)
				{
					m_hasNext = true;
				}
			}
			else if (m_notice.OKType == "ui")
			{
				if (m_notice.OKContent == "UIStore")
				{
					if(GameEnviroment.Instance.EnableGA) GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("OpenShop:Notice");
					PaymentManager.GetInstance().CartType = "UIServerNotice";
					LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
					if(CloudStore.Instance.LocalNotice.Count(p => !p.IsRead) > 0)
					{
						m_hasNext = true;
					}
				}
			}
			else
			{
				LoginState.Instance.ClosePopUpWindow();
			}
		});
		
		// Saved after IsRead is set, so the stored copy already records this notice as read.
		string base64 = ZipHelper.GZipCompressString(JsonConvert.SerializeObject(CloudStore.Instance.LocalNotice));
		DB.SetString("ServerNotice",base64);
		
		if (!Visible)
		{
			LoginState.Instance.PopUpWindow(this);
		}

	}
	
	public override void OnShow ()
	{
		base.OnShow ();
	}
	
	public override void OnUpdate ()
	{
		base.OnUpdate ();
		
		if (m_hasNext)
		{
			m_hasNext = false;
			ShowNotice();
		}


	}
}

/*
 * Loads each notification into the notice alert window and queues that window for the map screen
 * to pop later.
 */
using UnityEngine;

public class CookyNotification : NotificationManager {
	protected override void DoPopNotification(NotificationManager.NotificationItem item) {
		base.DoPopNotification(item);
		UIWindowManager.Singleton.GetUIWindow<UINoticeAlert>().SetPushItem(item);
		GlobalVars.InMapNeedPopWindowQueue.Enqueue(UIWindowManager.Singleton.GetUIWindow<UINoticeAlert>());
	}
}

using System;
using UnityEngine;

/// <summary>
/// The game's local notifications (a scene component; CookyNotification is the game's). When the app quits with
/// pushes on, it sets a reminder for the next day (kept in DB, as the device would keep it); a start after that time
/// counts as coming back by the reminder (GetPushType), and its notice pops up on the map (PopNotification).
/// </summary>
public class NotificationManager : MonoBehaviour
{
    public enum NotificationType
    {
        None,
        PushBack,
    }

    public class NotificationItem
    {
        /// <summary>Days the player was away.</summary>
        public int AlertDay;
        public string Content;
        public GameRewards Rewards = new GameRewards();
    }

    public static NotificationManager Singleton { get; private set; }

    NotificationItem m_popItem;

    protected virtual void Awake()
    {
        Singleton = this;
    }

    public void PushNotification()
    {
        DB.SetLong("PushTime", GlobalVars.TimeNow.Ticks);
        DB.SetLong("PushBackTime", GlobalVars.TimeNow.AddDays(1).Ticks);
        DB.Save();
    }

    /// <summary>The notification the app was started by: PushBack once the reminder's time has come, else None.</summary>
    public NotificationType GetPushType()
    {
        if (DB.HasKey("PushBackTime") && GlobalVars.TimeNow.Ticks >= DB.GetLong("PushBackTime"))
            return NotificationType.PushBack;
        return NotificationType.None;
    }

    /// <summary>The reminder is used up; its notice waits for PopNotification.</summary>
    public void RemovePushBackFlag()
    {
        int days = (int)(GlobalVars.TimeNow - new DateTime(DB.GetLong("PushTime"))).TotalDays;
        m_popItem = new NotificationItem { AlertDay = days, Content = string.Format(Localization.Get("PushBackNotice"), days),
            Rewards = CapsConfig.TranslateStrToRewards(new ConfigOperator("CapsConfig").GetStringValue("PushBackRewards")) };
        DB.DeleteKey("PushBackTime");
    }

    /// <summary>The app runs: reminders not yet due are dropped.</summary>
    public void RemoveAllLocalNotifications()
    {
        DB.DeleteKey("PushBackTime");
    }

    public void PopNotification()
    {
        if (m_popItem == null)
            return;
        NotificationItem item = m_popItem;
        m_popItem = null;
        DoPopNotification(item);
    }

    protected virtual void DoPopNotification(NotificationItem item)
    {
    }
}

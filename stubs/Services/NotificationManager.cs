// Stand-in for the local notifications plugin: scheduled reminders are kept in a list.
using System.Collections.Generic;
using UnityEngine;

public class NotificationManager : UnitySingleton<NotificationManager>
{
    public class Entry
    {
        public int seconds;
        public string text;
        public string title;
        public int id;
    }

    public List<Entry> scheduled = new List<Entry>();
    public bool registered;

    public void ScheduleNotification(int seconds, string text, string title, int id)
    {
        scheduled.Add(new Entry { seconds = seconds, text = text, title = title, id = id });
        Debug.Log($"Notification {id} in {seconds}s: {title}: {text}");
    }

    public void UnscheduleNotification()
    {
        scheduled.Clear();
        Debug.Log("Notifications cleared");
    }

    public void RegisterNotification()
    {
        registered = true;
        Debug.Log("Notifications registered");
    }
}

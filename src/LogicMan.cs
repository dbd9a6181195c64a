using I2.Loc;
using UnityEngine;

public class LogicMan: UnitySingleton<LogicMan>
{
    private bool started;

    // Called when user enter, and called once per lifecycle
    public void StartGame()
    {
        if (started)
        {
            return;
        }
        started = true;
        OnGameEnter();
    }

    private void OnGameEnter()
    {
        NotificationManager.Instance.UnscheduleNotification();

        ConfigMan.Instance.Reload();
        
        PlayerMan.Instance.InitData();
        
        GCManager.Instance.IsGameCenterAvailable();

        AnalyseManager.Instance.TrackLoginEvent();
        
        AdsManager.Instance.Init();

        ConfigMan.Instance.RequestServerCfg();
    }

    private void OnGameHide()
    {
        ScheduleNotifications();

        TTEventDispatcher.Instance.dispatchEvent("GameHide", null);
    }

    private void OnGameShow()
    {
        NotificationManager.Instance.UnscheduleNotification();
    }

    private void ScheduleNotifications()
    {
        // Reminders fire 1, 3, 7, 15 and 30 days after the app is hidden; 86400 is the number of
        // seconds in a day.
        int[] delays = { 1, 3, 7, 15, 30 };
        int index = 1;
        for (int i = 0; i < delays.Length; i++)
        {
            int interval = delays[i] * 86400;
            // Text keys run from noti_tips1 to noti_tips5 to match the five delays.
            string noti = "noti_tips" + (i + 1);

            // Notification ids start at 1, so each reminder has its own id.
            NotificationManager.Instance.ScheduleNotification(interval, LocalizationManager.GetTermTranslation(noti), LocalizationManager.GetTermTranslation("app_name"), index);
            index++;
        }
    }

    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            // StartGame enters the game only the first time; a later regain of focus does nothing.
            StartGame();
        }
    }

    void OnApplicationQuit()
    {
    }

    /// <summary>
    /// Reminders are scheduled and the game is paused when the app goes to the background; the
    /// reminders are cancelled when it returns.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            OnGameHide();
        }
        else
        {
            OnGameShow();
        }
    }
}

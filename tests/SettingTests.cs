/*
 * Covers the sound and vibration switches in settings and on the HUD, pause, the app going to the
 * background and back, clearing the save, and the config fetched from a server. Switches are
 * checked through their labels and sprites and through AudioSource.played and Handheld.vibrations.
 * Persistence is checked by resetting EngineLoop and starting the host again. The server test
 * serves two answers from a local HttpListener, points the bundled server.json at it and restores
 * the file in a finally block.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// Settings, pause, the app in the background, clearing the save, the server config.
public class SettingTests : GameTest
{
    [Fact]
    public void SettingsSwitchSoundAndVibrationAndKeepThemAfterARestart()
    {
        Host.Start();
        Play("click GameView.OnSettingClicked", "click SettingComponent.AudioClicked", "click SettingComponent.VibrateClicked");
        Assert.Equal(("Sound off", "Vibration off"), (Label("lblAudio"), Label("lblVibrate")));
        // The sound and vibration counts are taken after both switches are off; closing, starting
        // and swiping must not raise either of them.
        var (played, vibrations) = (AudioSource.played.Count, Handheld.vibrations);
        Play("click SettingComponent.CloseClicked", "click GameView.OnStartClicked", "swipe right");
        Assert.Equal((played, vibrations), (AudioSource.played.Count, Handheld.vibrations));
        // Starting again shows that both switches were kept in the save; one more click turns
        // sound back on.
        EngineLoop.Reset();
        Host.Start();
        Play("click GameView.OnSettingClicked");
        Assert.Equal(("Sound off", "Vibration off"), (Label("lblAudio"), Label("lblVibrate")));
        Play("click SettingComponent.AudioClicked");
        Assert.Equal("Sound on", Label("lblAudio"));
    }

    [Fact]
    public void TheHudSwitchesFlipTheSameSwitchesAndTheirSprites()
    {
        Host.Start();
        Play("click GameView.OnAudioClicked", "click GameView.OnVibrateClicked");
        Assert.False(AudioPlayer.Instance.IsEffectOn() || AudioPlayer.Instance.IsVibrateOn());
        // Sprites are compared by asset name.
        Assert.Equal(("button_sound_off", "button_shake_off"), (View.audioImage.sprite.name, View.vibrateImage.sprite.name));
        Play("click GameView.OnAudioClicked");
        Assert.Equal("button_sound_on", View.audioImage.sprite.name);
    }

    [Fact]
    public void PauseStopsTheLevelUntilTheNoticeIsAnswered()
    {
        StartAt(5);
        Play("click GameView.OnStartClicked");
        // MovePlayer and one engine step set the block moving before pause is clicked directly on
        // the host.
        View.MovePlayer("right");
        EngineLoop.Step();
        Host.Click("GameView.OnPauseClicked");
        var (position, time) = (Block.transform.position, Label("lblCountDown"));
        Play("wait 2");
        // During two paused seconds the notice reads Game paused, and neither the block nor the
        // countdown changes.
        Assert.Equal(("Game paused", position, time), (Label("lbInfo"), Block.transform.position, Label("lblCountDown")));
        Play("click NoticeComponent.OkClicked");
        Assert.NotEqual(position, Block.transform.position);
        // After OK the block moves on and the countdown shows 00:28.
        Assert.Equal("00:28", Label("lblCountDown"));
    }

    [Fact]
    public void BackgroundPausesAndSchedulesTheRemindersAndReturningCancelsThem()
    {
        Host.Start();
        // Sending the app to the background mid-level opens the pause notice and schedules the
        // reminders.
        Play("click GameView.OnStartClicked", "pause");
        Assert.Equal("dialogs: NoticeView", Dialogs());
        var reminders = NotificationManager.Instance.scheduled;
        // Reminders fall at 1, 3, 7, 15 and 30 days, in seconds (3 days is 259,200), with ids 1 to
        // 5.
        Assert.Equal(new[] { 1, 3, 7, 15, 30 }.Select(d => d * 86400), reminders.Select(r => r.seconds));
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, reminders.Select(r => r.id));
        Assert.Equal(("It's been a while. Come back and play!", "Roll and Clear"), (reminders[4].text, reminders[4].title));
        // Resuming cancels every reminder and logs exactly one Login event, and the pause notice
        // stays open.
        Play("resume");
        Assert.Empty(NotificationManager.Instance.scheduled);
        Assert.Equal(1, AnalyseManager.Instance.events.Count(e => e == "Login"));
        Assert.Equal("dialogs: NoticeView", Dialogs());
    }

    [Fact]
    public void ClearingTheSaveMakesTheNextStartANewPlayer()
    {
        // A save at level 4 with 2 keys and 90 diamonds is cleared, and the next start begins at
        // level 1 with none of either.
        StartAt(4, keys: 2, diamonds: 90);
        Play("click GameView.OnClearClicked");
        EngineLoop.Reset();
        Host.Start();
        Assert.Equal((1, 0, 0), (Player.level, Player.diamonds, Player.currentKeyCount));
    }

    [Fact]
    public void PausingAfterTheLevelEndedDoesNothing()
    {
        Host.Start();
        // The second attempt at level 1 ends with a back swipe, so the pause comes after the level
        // has ended.
        Play("click GameView.OnStartClicked", "swipe back", "wait 1", "click ResultComponent.RetryClicked", "click GameView.OnStartClicked", "swipe back");
        Play("click GameView.OnPauseClicked");
        // Pause still opens a notice over the result dialog, but after OK the block keeps falling
        // and ends below y -5.
        Assert.Equal("dialogs: NoticeView, ResultView", Dialogs());
        Play("click NoticeComponent.OkClicked", "wait 1");
        Assert.True(Block.transform.position.y < -5);
    }

    [Fact]
    public void TheConfigServerSetsThePopupStep()
    {
        var file = Path.Combine(System.AppContext.BaseDirectory, "Resources", "Config", "server.json");
        var saved = File.ReadAllText(file);
        // A listener on port 0 is handed a free port and is stopped at once, so HttpListener can
        // bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        // The first request gets a popup step of 1, the second a body that is not JSON.
        var answers = new[] { "{\"popupStep\": 1}", "not json" };
        Task.Run(() =>
        {
            foreach (var answer in answers)
            {
                var context = server.GetContext();
                using (var w = new StreamWriter(context.Response.OutputStream)) w.Write(answer);
            }
        });
        try
        {
            // server.json points at the local server before the reset and start, so the request
            // made at start gets the first answer.
            File.WriteAllText(file, $"{{\"url\": \"http://127.0.0.1:{port}/config.json\"}}");
            EngineLoop.Reset();
            StartAt(3);
            Assert.Equal(1, PopupMan.Instance.currentStep);
            WinLevel();
            // With step 1 set by the server, the first win at level 3 already opens the box view.
            Assert.Equal("dialogs: ResultView, BoxView", Dialogs());
            PopupMan.Instance.currentStep = 3;
            // The second request gets the non-JSON answer, and the step set by hand stays at 3.
            ConfigMan.Instance.RequestServerCfg();
            Assert.Equal(3, PopupMan.Instance.currentStep);
        }
        finally
        {
            // The file is restored even when an assertion fails, since later starts read it.
            File.WriteAllText(file, saved);
        }
    }
}

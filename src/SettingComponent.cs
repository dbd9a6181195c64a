/*
 * Settings dialog that shows the sound and vibration switches as translated labels from the I2
 * LocalizationManager and flips them in AudioPlayer's stored state. CreateAndPop refreshes before
 * Popup, so the labels are right when the dialog opens, and each click refreshes after changing a
 * switch.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Settings: the sound effect and vibration switches.
/// </summary>
public class SettingComponent : MonoBehaviour
{
    public Text lblAudio;
    public Text lblVibrate;

    void Refresh()
    {
        lblAudio.text = LocalizationManager.GetTranslation(UnitySingleton<AudioPlayer>.Instance.IsEffectOn() ? "sound_on" : "sound_off");
        lblVibrate.text = LocalizationManager.GetTranslation(UnitySingleton<AudioPlayer>.Instance.IsVibrateOn() ? "vibrate_on" : "vibrate_off");
    }

    public void AudioClicked()
    {
        // Flipping before playing the click means switching sound on is heard and switching it off
        // is silent.
        UnitySingleton<AudioPlayer>.Instance.SetEffectOn(!UnitySingleton<AudioPlayer>.Instance.IsEffectOn());
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Refresh();
    }

    public void VibrateClicked()
    {
        // The vibration click plays first, so it is heard whichever way the vibration switch goes.
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        UnitySingleton<AudioPlayer>.Instance.SetVibrateOn(!UnitySingleton<AudioPlayer>.Instance.IsVibrateOn());
        Refresh();
    }

    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
    }

    public void Popup() { UnitySingleton<DialogManager>.Instance.Popup(this.gameObject, new Dictionary<string, string>()); }

    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(this.gameObject);
    }

    public static void CreateAndPop()
    {
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/SettingView"));
        var script = go.GetComponent<SettingComponent>();
        script.Refresh();
        script.Popup();
    }
}

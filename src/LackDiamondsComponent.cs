/*
 * Warns that diamonds are short and shows the StoreMan watch-ads amount as a +N label. OK starts
 * the lack_diamonds reward video without closing the dialog; only the close button dismisses it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class LackDiamondsComponent : MonoBehaviour
{
    public Text diamondText;

    System.Action endAction;

    public void InitWith(System.Action action)
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("warning");
        diamondText.text = $"+{UnitySingleton<StoreMan>.Instance.GetWatchAdsDiamonds()}";
        endAction = action;
    }

    public void OkClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // Passing null means no result is handled here, and the dialog stays up.
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("lack_diamonds", null);
    }

    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
    }

    public void Popup() { UnitySingleton<DialogManager>.Instance.Popup(this.gameObject, new Dictionary<string, string>()); }

    public void Close()
    {
        // The callback runs before DialogManager closes the view, and on every close whether or
        // not a video was watched.
        if (endAction != null) endAction();
        UnitySingleton<DialogManager>.Instance.Close(this.gameObject);
    }

    public static void CreateAndPop(System.Action action)
    {
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/LackDiamondsView"));
        var script = go.GetComponent<LackDiamondsComponent>();
        script.InitWith(action);
        script.Popup();
    }
}

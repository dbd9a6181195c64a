/*
 * Shows a notice dialog from the NoticeView prefab in one of two layouts: a single-button form
 * from CreateAndPopYes or a two-button form from CreateAndPopYesNo, each toggling its own parent
 * node on. Every click handler plays the button sound, closes through DialogManager and only then
 * invokes a stored callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NoticeComponent : MonoBehaviour
{
    public GameObject ndYesNoParent;
    public GameObject ndYesParent;
    public Text lbYes;
    public Text lbNo;
    public Text lbOk;
    public Text lbTitle;
    public Text lbInfo;
    public GameObject ndClose;

    /// <summary>
    /// InitWithYes never sets noCallback, so in the single-button form only the handlers that use
    /// okCallback act.
    /// </summary>
    public System.Action okCallback;
    public System.Action noCallback;

    public void InitWithYes(string info, System.Action okAction)
    {
        ndYesNoParent.SetActive(false);
        ndYesParent.SetActive(true);
        lbInfo.text = info;
        okCallback = okAction;
    }

    /// <summary>
    /// yesInfo and cancelInfo label the two buttons; the title text is not set here.
    /// </summary>
    public void InitWithYesNo(string info, string yesInfo, string cancelInfo, System.Action okAction, System.Action noAction)
    {
        ndYesNoParent.SetActive(true);
        ndYesParent.SetActive(false);

        lbYes.text = yesInfo;
        lbNo.text = cancelInfo;
        okCallback = okAction;
        noCallback = noAction;
        lbInfo.text = info;
    }

    /// <summary>
    /// OkClicked, CloseClicked and CancelClicked all invoke okCallback; ConfirmClicked is the one
    /// that invokes noCallback.
    /// </summary>
    public void OkClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
        if (okCallback != null) okCallback();
    }

    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
        if (okCallback != null) okCallback();
    }

    public void CancelClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
        if (okCallback != null) okCallback();
    }

    public void ConfirmClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
        if (noCallback != null) noCallback();
    }

    public void Popup() { UnitySingleton<DialogManager>.Instance.Popup(this.gameObject, new Dictionary<string, string>()); }

    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(this.gameObject);
    }

    public static void CreateAndPopYes(string info,System.Action okAction)
    {
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/NoticeView"));
        var script = go.GetComponent<NoticeComponent>();
        script.InitWithYes(info, okAction);
        script.Popup();
    }

    public static void CreateAndPopYesNo(string info, string yesInfo, string cancelInfo, System.Action okAction, System.Action noAction)
    {
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/NoticeView"));
        var script = go.GetComponent<NoticeComponent>();
        script.InitWithYesNo(info, yesInfo, cancelInfo, okAction, noAction);
        script.Popup();
    }
}

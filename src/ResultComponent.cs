using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// The level result: a win with its diamond reward, or a loss with revive and retry.
/// </summary>
public class ResultComponent : MonoBehaviour
{
    public GameObject winNode;
    public GameObject loseNode;
    public Text lblReward;

    System.Action<bool> endAction;
    int reward;

    public void InitWith(bool win, int gold, System.Action<bool> action)
    {
        endAction = action;
        winNode.SetActive(win);
        loseNode.SetActive(!win);
        // The reward is the pass bonus plus the coins collected on a gold level.
        reward = Constant.PassDiamonds + gold;
        lblReward.text = $"+{reward}";
    }

    public void ClaimClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        UnitySingleton<PlayerMan>.Instance.AddDiamonds(reward, "pass_level", "", 0);
        GoOn();
    }

    public void MultiClaimClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // With no video watched the multiplier is 0 and the dialog stays.
        UnitySingleton<StoreMan>.Instance.CheckAndGetRandomMulti("pass_multi", multi =>
        {
            if (multi <= 0) return;
            UnitySingleton<PlayerMan>.Instance.AddDiamonds(reward * multi, "pass_multi", "", 0);
            GoOn();
        });
    }

    void GoOn()
    {
        UnitySingleton<GameMan>.Instance.ShowRate();
        UnitySingleton<GameMan>.Instance.ShowNotification();
        Close();
        UnitySingleton<GameMan>.Instance.CheckAndEnterGameScene();
    }

    public void ReviveClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("revive", watched =>
        {
            if (!watched) return;
            Close();
            if (endAction != null) endAction(true);
        });
    }

    public void RetryClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
        if (endAction != null) endAction(false);
        SceneManager.LoadScene("GameScene");
    }

    public void Popup() { UnitySingleton<DialogManager>.Instance.Popup(this.gameObject, new Dictionary<string, string>()); }

    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(this.gameObject);
    }

    public static void CreateAndPop(bool win, int gold, System.Action<bool> endAction = null)
    {
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/ResultView"));
        var script = go.GetComponent<ResultComponent>();
        script.InitWith(win, gold, endAction);
        script.Popup();
        // The key box or a free skin offer may open above a win.
        if (win) UnitySingleton<PopupMan>.Instance.TryShowPassPopup(null);
    }
}

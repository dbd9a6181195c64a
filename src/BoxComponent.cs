/*
 * Runs the key-box dialog. InitWith has GameMan pick the box rewards, resets the count of opened
 * boxes, makes one BoxItem per reward and subscribes to OpenKeyBox, whose handler counts an opened
 * box and refreshes the key label. OnDestroy removes that listener, so a closed dialog stops
 * counting. CreateAndPop runs InitWith before Popup, so the boxes exist when the dialog appears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The key box: nine chests, each opened with one key; a video gives three more keys.
/// </summary>
public class BoxComponent : MonoBehaviour
{
    public Transform boxContainer;
    public Text lblKeys;
    public GameObject moreKeysNode;

    public void InitWith()
    {
        var gameMan = UnitySingleton<GameMan>.Instance;
        gameMan.boxConfigs = gameMan.GetBoxRewards();
        gameMan.unlockBoxCount = 0;
        var boxPrefab = Resources.Load<GameObject>("Prefabs/BoxItem");
        for (var i = 0; i < gameMan.boxConfigs.Count; i++)
        {
            var box = Instantiate(boxPrefab, boxContainer);
            box.GetComponent<BoxItemComponent>().InitWith(gameMan.boxConfigs[i], i);
        }
        UnitySingleton<TTEventDispatcher>.Instance.addEventListener("OpenKeyBox", OnOpenKeyBox);
        UpdateKeys();
    }

    private void OnDestroy()
    {
        UnitySingleton<TTEventDispatcher>.Instance.removeEventListener("OpenKeyBox", OnOpenKeyBox);
    }

    void OnOpenKeyBox(TTEvent e)
    {
        UnitySingleton<GameMan>.Instance.unlockBoxCount++;
        UpdateKeys();
    }

    void UpdateKeys()
    {
        var keys = UnitySingleton<PlayerMan>.Instance.player.currentKeyCount;
        lblKeys.text = $"{keys}";
        // The more-keys button shows only with no keys left and fewer than 9 boxes opened: 0 keys
        // and 9 opened keeps it hidden.
        moreKeysNode.SetActive(keys <= 0 && UnitySingleton<GameMan>.Instance.unlockBoxCount < 9);
    }

    public void MoreKeysClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // A click on the hidden button still plays the sound but asks for no video.
        if (!moreKeysNode.activeSelf) return;
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("box_keys", watched =>
        {
            if (!watched) return;
            // A watched video sets the key count to 3 instead of adding 3.
            UnitySingleton<PlayerMan>.Instance.SetCurrentKeyCount(3);
            UpdateKeys();
        });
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
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/KeyBoxView"));
        var script = go.GetComponent<BoxComponent>();
        script.InitWith();
        script.Popup();
    }
}

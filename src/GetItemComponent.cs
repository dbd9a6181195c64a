/*
 * Pops a reward dialog in two forms: a plain one from GetItemView, and a watch-ads one from
 * BoxView with a custom button label, sprite scale and reward name. Every exit goes through Close,
 * which closes the dialog, passes the watched flag to the callback and then asks AdsManager for an
 * interstitial. A successful reward video sets watched, so the callback learns whether the ad was
 * finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GetItemComponent : MonoBehaviour
{
    public Text itemCount;
    public Image itemImage;
    public Text buttonText;

    System.Action<bool> endAction;
    string rewardName = "";
    /// <summary>
    /// Stays false unless the reward video reports success, so the OK and close buttons report
    /// false unless an ad was already finished.
    /// </summary>
    bool watched;
    /// <summary>
    /// Plain form: leaves rewardName empty and the button text as the prefab set it.
    /// </summary>
    public void InitWith(Sprite sprite, string desc, System.Action<bool> action)
    {
        endAction = action;
        itemCount.text = desc;
        itemImage.sprite = sprite;
        itemImage.SetNativeSize();

        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("get_items");
    }

    public void InitWith(Sprite sprite, string desc, string buttonDesc, float spriteScale, string name, System.Action<bool> action)
    {
        rewardName = name;
        endAction = action;
        itemCount.text = desc;
        itemImage.sprite = sprite;
        itemImage.SetNativeSize();
        itemImage.transform.localScale = Vector3.one * spriteScale;

        buttonText.text = buttonDesc;

        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("open_box");
    }

    public void OkClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
    }

    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
    }

    public void OnWatchAdsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // A second press after a finished video only closes; a false result from the video leaves
        // the dialog open with watched still false.
        if(!watched)
            UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo(rewardName, (w)=> {
                if (w) {
                    watched = true;
                    Close();
                }
            });
        else Close();
    }

    public void Popup() { UnitySingleton<DialogManager>.Instance.Popup(this.gameObject, new Dictionary<string, string>()); }

    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(this.gameObject);
        if (endAction != null) endAction(watched);
        UnitySingleton<AdsManager>.Instance.ShowInterstitial(AdsPlace.Pass);
    }

    public static void CreateAndPop(Sprite sprite, string count, System.Action<bool> endAction)
    {
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/GetItemView"));
        var script = go.GetComponent<GetItemComponent>();
        script.InitWith(sprite, count, endAction);
        script.Popup();
    }

    public static void CreateAndPopWatchAds(Sprite sprite, string desc, string buttonDesc,float spriteScale, string rewardName, System.Action<bool> endAction)
    {
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/BoxView"));
        var script = go.GetComponent<GetItemComponent>();
        script.InitWith(sprite, desc, buttonDesc, spriteScale, rewardName, endAction);
        script.Popup();
    }
    
}

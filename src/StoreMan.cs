/*
 * Runs the rewarded-video flow for the game. It registers as the ad listener, keeps the caller's
 * callback and reward name, and reports the outcome after the ad closes. isRewarded is cleared
 * when an ad begins, set by the finish report, and read half a second after the ad ends. It also
 * works out the diamond prices that grow with random skin purchases, and grants skins and box
 * rewards.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.U2D;

public class StoreMan: UnitySingleton<StoreMan>, IAdListener
{
    /// <summary>
    /// Only one pending callback is kept. A new request replaces any earlier one still waiting.
    /// </summary>
    private Action<bool> watchAdsAction;
    
    private string rewardVideoName = "";

    private bool isRewarded = false;
    // Start is called before the first frame update
    void Start()
    {
        AdsManager.Instance.SetAdListener(this);
    }

    public void CheckAndShowRewardVideo(string rewardName, Action<bool> resultAction)
    {
        rewardVideoName = rewardName;
        if (AdsManager.Instance.IsRewardVideoReady())
        {
            watchAdsAction = resultAction;
            AdsManager.Instance.ShowRewardVideoAd(name);
        }
        else
        {
            // When no ad is ready, the caller gets false at once and no ad is shown.
            resultAction?.Invoke(false);
            resultAction = null;
        }
    }

    public void OnRewardedVideoFinished(bool rewarded)
    {
        Debug.Log("OnRewardedVideoFinished:"+rewarded);
        this.isRewarded = rewarded;
    }

    public void OnInterstitialAdEnd(String channelName)
    {
    }

    public void OnShowVideoAdBegin()
    {
        Debug.Log("OnShowVideoAdBegin");
        this.isRewarded = false;
    }

    public void OnShowVideoAdEnd()
    {
        Debug.Log("OnShowVideoAdEnd");
        // The reward flag is read 0.5 s after the ad ends, so a finish report that arrives within
        // that time still counts.
        Sequence sequence = DOTween.Sequence();
        sequence.AppendInterval(0.5f);
        sequence.AppendCallback(() =>
        {
            if (this.isRewarded)
            {
                OnRewardedVideoRewarded();
            }
            else
            {
                watchAdsAction?.Invoke(false);
                watchAdsAction = null;
            }
        });
    }
    
    void OnRewardedVideoRewarded()
    {
        Dictionary<string, string> dimensions = new Dictionary<string, string>();
        dimensions.Add("name", rewardVideoName);
        AnalyseManager.Instance.TrackEvent("WatchRVSource", dimensions);
        
        PlayerMan.Instance.AddRewardedAdCount();
        
        // A pending callback receives true and is then cleared. With no callback waiting, a popup
        // offers the standard ad-reward diamonds instead.
        if (watchAdsAction != null)
        {
            watchAdsAction(true);
            watchAdsAction = null;
        }
        else
        {
            GetItemComponent.CreateAndPop(
                Resources.Load<SpriteAtlas>("UI").GetSprite("diamond_2"),
                "+" + GetWatchAdsDiamonds(),
                (b) =>
                {
                    // The amount is worked out again when the popup closes, not when it was
                    // opened.
                    PlayerMan.Instance.AddDiamonds(GetWatchAdsDiamonds(), "reward_video_"+rewardVideoName, "none", 0);
                });
        }
    }

    public int GetRandomCostDiamonds()
    {
        // The price is 300 plus 300 per earlier random skin, capped at 1500: 0 earlier → 300, 2 →
        // 900, 4 or more → 1500.
        int diamonds = 300 + PlayerMan.Instance.player.randomSkinCount * 300;
        if (diamonds > 1500)
        {
            diamonds = 1500;
        }

        return diamonds;
    }

    public void ClaimSkin(SkinConfig skinCfg)
    {
        PlayerMan.Instance.SetClaimedSkin(skinCfg.id);
        PlayerMan.Instance.SetCurrentSkinId(skinCfg.id);
        Dictionary<string,string> map = new Dictionary<string, string>();
        map["skinId"] = "" + skinCfg.id;
        AnalyseManager.Instance.TrackEvent("ClaimSkin", map);
    }

    public int GetWatchAdsDiamonds()
    {
        // Multiplies before dividing in integers: 300 → 120, 900 → 360, 1500 → 600.
        return GetRandomCostDiamonds() * 2 / 5;
    }

    public void CheckAndGetRandomDiamonds(string name, Action callback)
    {
        // The multiplier is fixed before the ad plays, so the spin shows the same amount that is
        // finally added.
        int diamondsCount = GameMan.Instance.GetDiamondsMulti();
        CheckAndShowRewardVideo(name, (w) =>
        {
            if (w)
            {
                // Once the spin ends, a popup shows the amount and adds it when closed. If the ad
                // gave no reward, only the caller's callback runs.
                LuckySpinComponent.CreateAndPop(diamondsCount, Constant.MultiDiamondsRange, () =>
                {
                    GetItemComponent.CreateAndPop(Resources.Load<SpriteAtlas>("UI").GetSprite("diamond_2"),
                        "+" + diamondsCount,
                        b => { PlayerMan.Instance.AddDiamonds(diamondsCount, "reward_video_"+name, "none", 0); });
                });
            }
            else
            {
                callback?.Invoke();
            }
        });
    }

    public void CheckAndGetRandomMulti(string name, Action<int> callback)
    {
        // The caller gets the multiplier after the spin, or 0 if the ad gave no reward.
        int multi = GameMan.Instance.GetPassWinMulti();
        CheckAndShowRewardVideo(name, (w) =>
        {
            if (w)
            {
                LuckySpinComponent.CreateAndPop(multi, Constant.MultiClaimRange, () =>
                {
                    callback?.Invoke(multi);
                });
            }
            else
            {
                callback?.Invoke(0);
            }
        });
    }

    public void ClaimBoxReward(BoxConfig boxConfig)
    {
        // Only diamond and skin boxes are handled. Other item types give nothing.
        switch (boxConfig.type)
        {
            case ItemType.DIAMOND:
                PlayerMan.Instance.AddDiamonds(boxConfig.count, "box_reward", "", 0);
                break;
            case ItemType.SKIN:
                ClaimSkin(boxConfig.skinConfig);
                break;
        }
    }
}

/*
 * Decides which popup follows a level result. A key box is shown first when the player holds three
 * keys. Otherwise, once the player is above a level limit, a watch-ads offer is tried every
 * currentStep results, taking the candidate shown least often first. resultCount, lastPopCount and
 * allPopedResult work together: results since the last attempt set the timing, and once every
 * candidate has been used up, the show counts reset after a further number of results. It also
 * picks a random skin the player lacks for a 12-hour trial offer, and asks about expired trials.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;

/// <summary>
/// Pairs a show count with a check that tries to open its popup and returns whether it did.
/// </summary>
class WatchAdsEntity
{
    public Func<Action<bool>, bool> checkAction;
    public int count;

    public WatchAdsEntity(int c, Func<Action<bool>, bool> action)
    {
        count = c;
        checkAction = action;
    }
}
public class PopupMan: UnitySingleton<PopupMan>
{
    public int currentStep = 3;
    private bool showedWheel = false;
    private Dictionary<String, WatchAdsEntity> watchAdsMap = new Dictionary<string, WatchAdsEntity>();
    private List<WatchAdsEntity> watchAdsList = new List<WatchAdsEntity>();
    private int lastPopCount = 0;
    public int resultCount = 0;
    private int allPopedResult = 0;
    
    public override void SingletonInit()
    {
        // "skin" is the only candidate registered. The list holds the same objects as the map, so
        // counts changed through either one are shared.
        watchAdsMap.Add("skin", new WatchAdsEntity(0, CheckWatchAdsGetSkin));

        foreach (var key in watchAdsMap.Keys)
        {
            watchAdsList.Add(watchAdsMap[key]);
        }
    }

    public void AddResultCount()
    {
        resultCount++;
    }

    private bool CheckMinPopDialog(Action<bool> callback)
    {
        // Sorts by ascending show count so the least-shown candidate is tried first. The first
        // candidate that shows a popup ends the search.
        watchAdsList.Sort((WatchAdsEntity a, WatchAdsEntity b) => { return (a.count - b.count); });
        
        for (var i = 0; i < watchAdsList.Count; i++)
        {
            if (watchAdsList[i].checkAction(callback))
            {
                return true;
            }
        }

        // When no candidate could show, the current result count is recorded once. This starts the
        // window that TryResetPopCount measures.
        if (allPopedResult == 0)
        {
            allPopedResult = resultCount;
        }
        
        return false;
    }

    public bool TryShowPassPopup(Action<bool> callback)
    {
        // The key box takes priority over the result-based popups.
        if (CheckAndShowBox())
        {
            return true;
        }
        
        bool ret = false;
        if (PlayerMan.Instance.GetLevel() > Constant.PopupLevelLimit && resultCount > 0)
        {
            // With currentStep 3, lastPopCount 0 and resultCount 3, a popup is tried and
            // lastPopCount becomes 3, so the next try comes at 6. lastPopCount moves forward even
            // if nothing was shown.
            if (resultCount - lastPopCount >= currentStep)
            {
                lastPopCount = resultCount;
                ret = CheckMinPopDialog(callback);
            }
            TryResetPopCount();
        }
        return ret;
    }

    public void TryResetPopCount()
    {
        // Once more than Constant.PopupResetLimit results have passed since all candidates were
        // used up, every show count returns to 0 and candidates can be offered again.
        if (allPopedResult > 0 && (resultCount - allPopedResult) > Constant.PopupResetLimit) 
        {
            allPopedResult = 0;
            for (var i = 0; i < watchAdsList.Count; i++)
            {
                watchAdsList[i].count = 0;
            }
        }
    }

    public bool CheckAndShowBox()
    {
        // Three or more collected keys open the box.
        if (PlayerMan.Instance.player.currentKeyCount >= 3)
        {
            BoxComponent.CreateAndPop();
            return true;
        }
        return false;
    }
    
    public SkinConfig GetRandomSkinConfig()
    {
        List<SkinConfig> skinConfigs = ConfigMan.Instance.skinConfigs;
        List<SkinConfig> randomSkinConfigs = new List<SkinConfig>();
        
        SkinConfig sc = null;

        bool has;
        bool expire;
        for (int i = 0; i < skinConfigs.Count; i++)
        {
            sc = skinConfigs[i];

            has = PlayerMan.Instance.HasSkin(sc.id);
            expire = PlayerMan.Instance.IsExperienceSkin(sc.id);

            // Candidates are skins that are neither owned nor in an active trial.
            if (!has && !expire)
            {
                randomSkinConfigs.Add(sc);
            }
        }

        // null when every skin is owned or on trial.
        if (randomSkinConfigs.Count <= 0)
        {
            return null;
        }
        
        var ind = UnityEngine.Random.Range(0, randomSkinConfigs.Count);
        return randomSkinConfigs[ind];
    }
    
    public bool CheckWatchAdsGetSkin(Action<bool> callback)
    {
        // Each offer is limited to Constant.MaxPopCount showings until TryResetPopCount clears the
        // count.
        if (watchAdsMap["skin"].count >= Constant.MaxPopCount)
        {
            return false;
        }
        var skinCfg = GetRandomSkinConfig();
        if (skinCfg != null)
        {
            Sprite skinSp = Resources.Load<SpriteAtlas>("SkinsUI").GetSprite(skinCfg.image);
            string title = I2.Loc.LocalizationManager.GetTranslation("limit_skin_title");
            string subTitle = I2.Loc.LocalizationManager.GetTranslation("free_title");
            GetItemComponent.CreateAndPopWatchAds(skinSp, title, subTitle, 1.0f, "pass_free_skin", (b) =>
            {
                // Watching the ad gives a 12-hour trial: the skin is owned and equipped at once
                // and a confirmation popup opens. The caller's callback gets the result either
                // way.
                if (b)
                {
                    PlayerMan.Instance.SetSkinTime(skinCfg.id);
                    PlayerMan.Instance.SetClaimedSkin(skinCfg.id);
                    PlayerMan.Instance.SetCurrentSkinId(skinCfg.id);
                    GetItemComponent.CreateAndPop(Resources.Load<SpriteAtlas>("SkinsUI").GetSprite(skinCfg.image), I2.Loc.LocalizationManager.GetTranslation("get_limit_skin"),(w) => { });
                }

                callback?.Invoke(b);
            });
            // The count goes up when the offer is shown, whether or not the ad is later watched.
            watchAdsMap["skin"].count++;
            
            return true;
        }

        return false;
    }

    public bool CheckExpiredSkin()
    {
        bool hasExpireSkin = false;
        
        Dictionary<int, long> timeMap = PlayerMan.Instance.player.skinTimeMap;

        foreach (var id in timeMap.Keys)
        {
            SkinConfig skinCfg = ConfigMan.Instance.GetSkinConfig(id);
            long time = timeMap[id];
            
            // Zero entries are skipped. Any other time at or before now counts as expired, and
            // each such skin gets its own popup.
            if (time > 0 && time <= Utils.Instance.GetTotalMillionSeconds(DateTime.Now))
            {
                Sprite skinSp = Resources.Load<SpriteAtlas>("SkinsUI").GetSprite(skinCfg.image);
                string title = I2.Loc.LocalizationManager.GetTranslation("skin_expire_tips");
                string subTitle = I2.Loc.LocalizationManager.GetTranslation("forever_title");
                GetItemComponent.CreateAndPopWatchAds(skinSp, title, subTitle, 1.0f, "expire_skin", (b) =>
                {
                    if (b)
                    {
                        // Either way the trial timer is removed. Watching makes the skin
                        // permanent, while declining also removes ownership and equips skin 1.
                        PlayerMan.Instance.ClearExperienceSkin(id);
                        PlayerMan.Instance.SetClaimedSkin(id);
                    }
                    else
                    {
                        PlayerMan.Instance.ClearExperienceSkin(id);
                        PlayerMan.Instance.SetCurrentSkinId(1);
                    }
                });

                hasExpireSkin = true;
            }
        }
        
        return hasExpireSkin;
    }
}

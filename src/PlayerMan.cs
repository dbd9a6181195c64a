/*
 * Holds the player's saved progress in a PlayerInfo and stores it in PlayerPrefs as one JSON
 * string under one key. InitData must run before any accessor, because player stays null until
 * then. Most setters change one field, rewrite the whole object to storage, and some dispatch a
 * dispatcher event ("UpdateDiamonds", "UpdateSkin", "UpdateItem") so listeners can refresh. Trial
 * skins combine two maps: skinMap marks ownership and skinTimeMap holds expiry times in
 * milliseconds.
 */
using System;
using System.Collections.Generic;
using Entity;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Event payload for "UpdateDiamonds": the new total and the signed change that produced it.
/// </summary>
public class DiamondsUpdate: ITTEventData
{
    public int diamonds;
    public int delta;

    public DiamondsUpdate(int diamonds, int delta)
    {
        this.diamonds = diamonds;
        this.delta = delta;
    }
}

public class PlayerMan: UnitySingleton<PlayerMan>
{
    private bool inited;
    private static string PLAYER_KEY = "player_key";
    public PlayerInfo player;
    
    public void InitData()
    {
        // Only the first call loads data. Later calls return at once, so a repeated call does not
        // overwrite changes made in memory.
        if (inited)
        {
            return;
        }
        inited = true;
        
        string playerJson = PlayerPrefs.GetString(PLAYER_KEY, "");
        // An empty stored string means nothing has been saved yet. A default player is created and
        // its starting diamonds are reported to analytics as a gain.
        if (playerJson.Equals(""))
        {
            player = PlayerInfo.CreateDefault();
            
            AnalyseManager.Instance.AddVirtualCurrency("init_player", player.diamonds);
        }
        else
        {
            player = JsonConvert.DeserializeObject<PlayerInfo>(playerJson);
            PlayerInfo.FixPlayer(player);
        }
    }

    private void FlushToStorage()
    {
        // Serializes the whole player, so every flush replaces the previous save completely.
        string playerJson = JsonConvert.SerializeObject(player);
        PlayerPrefs.SetString(PLAYER_KEY, playerJson);
    }

    public void RemoveAds()
    {
        player.removeAds = true;
        FlushToStorage();
    }

    public void SetRated()
    {
        player.rated = true;
        FlushToStorage();
    }

    public int GetLevel()
    {
        return player.level;
    }
    
    public void SetLevel(int level)
    {
        // The level only moves forward. At level 5, SetLevel(3) changes nothing and does not write
        // to storage.
        if (player.level < level)
        {
            player.level = level;
            FlushToStorage();
        }
    }

    public void AddInterstitialAdCount()
    {
        player.interstitialAdCount++;
        FlushToStorage();
    }

    public void AddRewardedAdCount()
    {
        player.rewardedAdCount++;
        FlushToStorage();
    }

    /// <summary>
    /// diamonds is signed: a positive value is a gain reported with reason, and a negative value is
    /// a spend reported with the item name and count. For example, AddDiamonds(-300, "", "skin", 1)
    /// records a spend of 300 for one "skin" and lowers the total by 300. With 0 no analytics is
    /// sent, but the save and the event with delta 0 still happen.
    /// </summary>
    public void AddDiamonds(int diamonds, string reason, string buyItemName, int buyItemCount, bool hasAudio = true)
    {
        if (diamonds > 0)
        {
            // An empty reason logs an error and falls back to a fixed label, and the diamonds are
            // still added.
            if (reason != "")
            {
                AnalyseManager.Instance.AddVirtualCurrency(reason, diamonds);
            }
            else
            {
                AnalyseManager.Instance.AddVirtualCurrency("unkonw_reason", diamonds);
                Debug.LogError("error addDiamonds unknown reason:" + reason);
            }
            
            if (hasAudio)
            {
                AudioPlayer.Instance.PlayEffectByKey("add_diamonds", false);
                AudioPlayer.Instance.VibrateShort();
            }
        }
        else if(diamonds < 0)
        {
            // A spend without an item name and a positive count logs an error and is recorded with
            // count 0, but the total still drops.
            if (buyItemName.Length > 0 && buyItemCount > 0)
            {
                AnalyseManager.Instance.ConsumeVirtualCurrency(buyItemName, buyItemCount, -diamonds);
            }
            else
            {
                Debug.LogError("error addDiamonds unknown buyItemName:" + buyItemName+",buyItemCount:"+buyItemCount);
                AnalyseManager.Instance.ConsumeVirtualCurrency("unknown_reason", 0, -diamonds);
            }
        }
        
        player.diamonds += diamonds;
        FlushToStorage();
        TTEventDispatcher.Instance.dispatchEvent("UpdateDiamonds", new DiamondsUpdate(player.diamonds, diamonds));
    }

    public int GetDiamonds()
    {
        return player.diamonds;
    }

    public bool HasSkin(int id)
    {
        // An id not in the map is not owned. A present id returns its stored flag, which
        // RemoveClaimedSkin sets to false.
        if (!player.skinMap.ContainsKey(id))
        {
            return false;
        }
        return player.skinMap[id];
    }

    public int GetCurrentSkinId()
    {
        return player.currentSkinId;
    }

    public void SetCurrentSkinId(int id)
    {
        // Choosing the skin already in use returns early, with no save and no "UpdateSkin" event.
        if (id == player.currentSkinId)
        {
            return;
        }
        player.currentSkinId = id;
        FlushToStorage();

        TTEventDispatcher.Instance.dispatchEvent("UpdateSkin", null);
    }

    public void SetClaimedSkin(int id)
    {
        if (player.skinMap == null)
        {
            player.skinMap = new Dictionary<int, bool>();
        }
        player.skinMap[id] = true;

        Dictionary<string, string> evt = new Dictionary<string, string>();
        // The count covers every id ever written to the map, including ones later set to false.
        evt.Add("count", "" + player.skinMap.Count);
        AnalyseManager.Instance.TrackEvent("OwnedSkin", evt);

        FlushToStorage();
    }

    public void RemoveClaimedSkin(int id)
    {
        player.skinMap[id] = false;
        FlushToStorage();
    }

    public int GetItemCount(ItemType type)
    {
        return player.itemMap[type];
    }

    public bool UseItem(ItemType type)
    {
        // With a count of zero or less nothing changes and false is returned. Otherwise one item
        // is used, saved, and "UpdateItem" is dispatched.
        if (GetItemCount(type) > 0)
        {
            player.itemMap[type]--;
            FlushToStorage();
            
            TTEventDispatcher.Instance.dispatchEvent("UpdateItem", null);
            return true;
        }

        return false;
    }

    public void SetSkinTime(int skinId)
    {
        // The trial ends 12 hours from now: 12 × 1000 × 60 × 60 = 43,200,000 ms. The L suffix
        // keeps the arithmetic in long.
        player.skinTimeMap[skinId] = Utils.Instance.GetTotalMillionSeconds(DateTime.Now) + 12L * 1000 * 60 * 60;
        FlushToStorage();
    }

    public long GetSkinTime(int skinId)
    {
        if (player.skinTimeMap.ContainsKey(skinId))
        {
            return player.skinTimeMap[skinId];
        }

        // 0 means no trial time has been recorded for this skin.
        return 0;
    }

    public bool IsExperienceSkin(int skinId)
    {
        // A trial is active only while its expiry is strictly in the future. At the exact expiry
        // time or later this returns false.
        if (player.skinTimeMap.ContainsKey(skinId) && 
            player.skinTimeMap[skinId] - Utils.Instance.GetTotalMillionSeconds(DateTime.Now) > 0)
        {
            return true;
        }

        return false;
    }

    public void ClearExperienceSkin(int skinId)
    {
        // Removes the timer and then marks the skin as not owned. A caller that converts a trial
        // into a permanent skin claims it again afterwards.
        player.skinTimeMap.Remove(skinId);
        RemoveClaimedSkin(skinId);
    }

    public void AddItem(ItemType type, int count)
    {
        player.itemMap[type] += count;
        FlushToStorage();
        TTEventDispatcher.Instance.dispatchEvent("UpdateItem", null);
    }

    public void SetItem(ItemType type, int count)
    {
        player.itemMap[type] = count;
        FlushToStorage();
        TTEventDispatcher.Instance.dispatchEvent("UpdateItem", null);
    }

    public void SetGuided(bool guided)
    {
        player.guided = guided;
        FlushToStorage();
    }

    public void AddKeyCollectedLevel(int level)
    {
        player.keyCollectedMap[level] = true;
    }

    public bool IsKeyColledted(int level)
    {
        // A level counts only if its entry exists and is true.
        return player.keyCollectedMap.ContainsKey(level) && player.keyCollectedMap[level];
    }

    public void AddCurrentKeyCount()
    {
        player.currentKeyCount++;
        FlushToStorage();
    }

    public void SetCurrentKeyCount(int count)
    {
        player.currentKeyCount = count;
        FlushToStorage();
    }

    public void ReduceCurrentKeyCount()
    {
        player.currentKeyCount--;
        FlushToStorage();
    }

    public void AddRandomSkinCount()
    {
        player.randomSkinCount++;
        FlushToStorage();
    }

    public void SetSkinGuided()
    {
        player.skinGuided = true;
        FlushToStorage();
    }
}

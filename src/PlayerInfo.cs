/*
 * Save data for one player. CreateDefault starts at level 1 wearing skin 1, which it also marks as
 * owned. FixPlayer replaces each missing dictionary with an empty one and gives each ItemType a
 * count of 0 when it has none, so a save read without those fields can be used without null
 * checks.
 */
using System;
using System.Collections.Generic;

namespace Entity
{
    /// <summary>
    /// The player's save, kept by PlayerMan as JSON.
    /// </summary>
    public class PlayerInfo
    {
        public int level;
        public int diamonds;
        public bool removeAds;
        public bool rated;
        public int interstitialAdCount;
        public int rewardedAdCount;
        public Dictionary<int, bool> skinMap;
        public int currentSkinId;
        public Dictionary<ItemType, int> itemMap;
        public Dictionary<int, long> skinTimeMap;
        public bool guided;
        public bool skinGuided;
        public Dictionary<int, bool> keyCollectedMap;
        public int currentKeyCount;
        public int randomSkinCount;

        public static PlayerInfo CreateDefault()
        {
            var p = new PlayerInfo();
            p.level = 1;
            p.currentSkinId = 1;
            // Must run before the next line, because skinMap is still null on a fresh instance.
            FixPlayer(p);
            p.skinMap[1] = true;
            return p;
        }

        public static void FixPlayer(PlayerInfo p)
        {
            if (p.skinMap == null) p.skinMap = new Dictionary<int, bool>();
            if (p.itemMap == null) p.itemMap = new Dictionary<ItemType, int>();
            if (p.skinTimeMap == null) p.skinTimeMap = new Dictionary<int, long>();
            if (p.keyCollectedMap == null) p.keyCollectedMap = new Dictionary<int, bool>();
            foreach (ItemType t in Enum.GetValues(typeof(ItemType)))
            {
                // An ItemType added to the enum gets a 0 entry the next time an older save is
                // fixed.
                if (!p.itemMap.ContainsKey(t)) p.itemMap[t] = 0;
            }
        }
    }
}

/*
 * Runs a level session through the game's singletons: it passes collision and removal callbacks to
 * the attached GameView, counts wins and failures, moves the saved level forward through PlayerMan
 * and reports level results to analytics. It also draws random skins, box rewards and multipliers
 * from config tables. The view-dependent calls return false or 1, or do nothing, until
 * InitGameView supplies a view.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using I2.Loc;
using DG.Tweening;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using Newtonsoft.Json;

public class GameMan : UnitySingleton<GameMan> {
    public GameView gameView;
    private ItemType lastItemType;
    int successCount = 0;
    /// <summary>
    /// Counts losses and refreshes since the last win or skip; OnGameWin and SkipLevel reset it to
    /// zero, while successCount is never reset here.
    /// </summary>
    int failedCount = 0;
    private bool rated = false;
    public List<BoxConfig> boxConfigs = null;
    public int unlockBoxCount;
    bool goldLevel = false;


    public void InitGameView(GameView view) {
        gameView = view;
    }

    public bool CanShowCollisionParticle() {
        if (gameView != null) {
            return gameView.CanShowCollisionParticle();
        } else {
            return false;
        }
    }

    public void OnGameStart() {
        UnitySingleton<PopupMan>.Instance.CheckExpiredSkin();
    }

    public int GetFailCount() {
        return failedCount;
    }    

    public void OnGameEnd() {
        failedCount += 1;

        AnalyseManager.Instance.TrackEvent("LevelFail", new Dictionary<string, string> { { "level", UnitySingleton<PlayerMan>.Instance.GetLevel()+"" } });

        UnitySingleton<PopupMan>.Instance.AddResultCount();
    }

    public void OnGameRefresh() {
        failedCount += 1;
    }

    public void OnGameWin() {
        UnitySingleton<PopupMan>.Instance.AddResultCount();
        AnalyseManager.Instance.TrackEvent("LevelPass", new Dictionary<string, string> { { "level", UnitySingleton<PlayerMan>.Instance.GetLevel() + "" } });


        successCount += 1;
        failedCount = 0;

        int maxLevel = UnitySingleton<ConfigMan>.Instance.GetMaxLevel();        
        // The check uses <=, so the level can go one past the last: with a max of 50, winning
        // level 50 stores 51, and the level then stays at 51, which CheckAndEnterGameScene treats
        // as all levels completed.
        if (UnitySingleton<PlayerMan>.Instance.GetLevel() <= maxLevel) {
            UnitySingleton<PlayerMan>.Instance.SetLevel(UnitySingleton<PlayerMan>.Instance.GetLevel() + 1);
        }
    }    

    public LevelConfig GetLevelConfig() {        

        return UnitySingleton<ConfigMan>.Instance.GetLevelConfig(UnitySingleton<PlayerMan>.Instance.GetLevel());
    }

    public void RandomBallVelocity(GameObject ball) {
        var rb = ball.GetComponent<Rigidbody>();
        float angle = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;
        // Keeps the current speed but picks a random heading in the horizontal XZ plane, dropping
        // any vertical part; a ball at rest stays at rest.
        rb.velocity = new Vector3((float)Math.Cos(angle), 0, (float)Math.Sin(angle)) * rb.velocity.magnitude;
    }

    public void OnBallMeetBoard(GameObject ball, GameObject board) {
    }

    public SkinConfig GetRandomSkinCfg(List<SkinConfig> skinList) {
        List<SkinConfig> list = new List<SkinConfig>();
        for (int i = 0; i < skinList.Count; i++) {
            var cfg = skinList[i];
            if (!UnitySingleton<PlayerMan>.Instance.HasSkin(cfg.id)) {
                list.Add(cfg);
            }
        }

        // Null means every skin in the list is owned, or the list is empty; GetBoxRewards falls
        // back to diamonds on null.
        if (list.Count <= 0) {
            return null;
        }

        //random
        int index = UnityEngine.Random.Range(0, list.Count);
        return list[index];
    }
    public bool IsSkinAllUnlocked(List<SkinConfig> skinList) {
        for (int i = 0; i < skinList.Count; i++) {
            var cfg = skinList[i];
            if (!UnitySingleton<PlayerMan>.Instance.HasSkin(cfg.id)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Grants and equips the skin, then charges the random-skin price by passing it negated to
    /// AddDiamonds.
    /// </summary>
    public void OnRandomSkinOwned(SkinConfig skinCfg) {
        UnitySingleton<PlayerMan>.Instance.SetClaimedSkin(skinCfg.id);
        UnitySingleton<PlayerMan>.Instance.SetCurrentSkinId(skinCfg.id);

        //Diamonds
        UnitySingleton<PlayerMan>.Instance.AddDiamonds(-UnitySingleton<StoreMan>.Instance.GetRandomCostDiamonds(), "random_skin", "skin", 1, true);        

        //Analyse
        var map = new Dictionary<string, string>();
        map["skinId"] = "" + skinCfg.id;
        AnalyseManager.Instance.TrackEvent("RandomGetSkin", map);

        UnitySingleton<PlayerMan>.Instance.AddRandomSkinCount();
    }


    public void OnRemoveGrid(GameObject obj) {
        if (gameView) {
            gameView.OnRemoveGrid(obj);
        }
    }

    public void OnRemoveGold(GameObject obj) {
        if (gameView) {
            gameView.OnRemoveGold(obj);
        }
    }

    public void OnRemoveKey(GameObject obj) {
        if (gameView) {
            gameView.OnRemoveKey(obj);
        }
    }

    public void CheckAndEnterGameScene() {        
        int currentLv = UnitySingleton<PlayerMan>.Instance.GetLevel();
        int maxLv = UnitySingleton<ConfigMan>.Instance.GetMaxLevel();
        // Above the max only after the last level was won or skipped; the scene loads once the
        // completion notice is confirmed.
        if (currentLv > maxLv) {
            NoticeComponent.CreateAndPopYes(I2.Loc.LocalizationManager.GetTranslation("all_completed"), () => {
                SceneManager.LoadScene("GameScene");
            });
        } else {
            SceneManager.LoadScene("GameScene");
        }
    }

    public bool ShowRate() {
        // Because of short-circuiting, a review is only attempted on wins 3, 6, 9 and so on.
        if (successCount > 0 && (successCount % 3 == 0) && UnitySingleton<RateManager>.Instance.LaunchAppReview()) {
            return true;
        }
        return false;
    }

    public void ShowNotification() {
        if (successCount == 2) {
            NotificationManager.Instance.RegisterNotification();
        }
    }

    public bool CanShowSkinReminder() {
        if (!UnitySingleton<PlayerMan>.Instance.player.skinGuided) {
            return true;
        }
        return UnitySingleton<PlayerMan>.Instance.GetDiamonds() >= UnitySingleton<StoreMan>.Instance.GetRandomCostDiamonds();
    }

    public void SkipLevel() {
        failedCount = 0;
        // Unlike OnGameWin, this skips the max-level check, so CheckAndEnterGameScene may show the
        // completion notice.
        UnitySingleton<PlayerMan>.Instance.SetLevel(UnitySingleton<PlayerMan>.Instance.GetLevel()+1);
        CheckAndEnterGameScene();
    }

    public int GetBallCount() {
        if (gameView) {
            return gameView.GetBallCount();
        }
        return 1;
    }

    /// <summary>
    /// Each row is {min, max, weight}, with weights read as percentages against a roll of 0 to 99.
    /// With rows {1,1,50}, {2,3,30}, {4,5,20} and a roll of 65, row 0 misses (50 &gt; 65 is false),
    /// row 1 hits (80 &gt; 65), and the result is 2 or 3, since end+1 makes max inclusive. If the
    /// weights sum to no more than the roll, the first row's range is used.
    /// </summary>
    public int GetRandomCfg(int[,] possibilityCfg) {
        int randPer = UnityEngine.Random.Range(0, 100);
        int accumulation = 0;
        int start = possibilityCfg[0, 0];
        int end = possibilityCfg[0, 1];
        int max = possibilityCfg.GetLength(0);
        for (int i = 0; i < max; i++) {
            if (accumulation + possibilityCfg[i, 2] > randPer) {
                start = possibilityCfg[i, 0];
                end = possibilityCfg[i, 1];
                break;
            }
            accumulation += possibilityCfg[i, 2];
        }
        return UnityEngine.Random.Range(start, end+1);
    }
    public int GetPassWinMulti() {
        return GetRandomCfg(Constant.MultiClaimPossibility);
    }

    public int GetDiamondsMulti() {
        return GetRandomCfg(Constant.MultiDiamondsPossibility);
    }

    public void SetGoldLevel(bool b) {
        goldLevel = b;
    }
    public bool IsGoldLevel() {
        return goldLevel;
    }

    public List<BoxConfig> GetBoxRewards() {
        BoxRewardConfig cfg = UnitySingleton<ConfigMan>.Instance.boxRewarConfig;
        var boxReward1 = cfg.boxReward1;
        var boxReward2 = cfg.boxReward2;
        var boxReward3 = cfg.boxReward3;
        List<BoxConfig> reward = new List<BoxConfig>();

        //一个皮肤
        #region
        BoxConfig r1 = boxReward1[UnityEngine.Random.Range(0, boxReward1.Count)];
        // r1 is an element of the config list, so this writes skinConfig into that config object.
        if (r1.type == ItemType.SKIN) {
            r1.skinConfig = GetRandomSkinCfg(UnitySingleton<ConfigMan>.Instance.skinConfigs);

        } else {
            Debug.Log("error:reward type:" + r1.type);
        }

        //如果随机不到皮肤, 则给钻石
        if (r1.skinConfig == null) {
            // A draw that yields no skin becomes a new 500-diamond box, so the first slot always
            // holds a reward.
            r1 = new BoxConfig();
            r1.type = ItemType.DIAMOND;
            r1.count = 500;
        }
        reward.Add(r1);
        #endregion


        //两个金币
        #region
        UnitySingleton<Utils>.Instance.Shuffle(boxReward2);
        // The first two shuffled entries are taken here and six below, so the lists need at least
        // two and six entries, giving nine rewards.
        for (int i = 0; i < 2; i++) {
            reward.Add(boxReward2[i]);
        }
        #endregion

        //6个棒棒
        #region
        UnitySingleton<Utils>.Instance.Shuffle(boxReward3);
        for (int i = 0; i < 6; i++) {
            reward.Add(boxReward3[i]);
        }
        #endregion

        return reward;
    }
    /// <summary>
    /// Index 0 is held back by unlockBoxCount: below 3 a draw of 0 is re-rolled once, below 6 it is
    /// re-rolled half the time, and a re-roll can land on 0 again. boxConfigs must not be empty,
    /// since Random.Range(0, 0) gives 0 and indexing an empty list throws.
    /// </summary>
    public BoxConfig RandomBox() {
        int rand = UnityEngine.Random.Range(0, boxConfigs.Count);
        if (unlockBoxCount < 3) {
            //取消解锁棒棒
            if (rand == 0) {
                rand = UnityEngine.Random.Range(0, boxConfigs.Count);
            }
        } else if (unlockBoxCount < 6) {
            //概率解锁棒棒
            if ((rand == 0) && (UnityEngine.Random.Range(0, 100) < 50)) {
                rand = UnityEngine.Random.Range(0, boxConfigs.Count);
            }
        } else {
            //全部解锁
        }
        var boxCfg = boxConfigs[rand];
        // Removes the instance from the shared boxConfigs list itself.
        boxConfigs.Remove(boxCfg);
        return boxCfg;
    }
}

/*
 * Reads the JSON files under Resources/Config with Newtonsoft.Json and answers lookups on them.
 * Reload has to run before GetMaxLevel or GetLevelConfig, because the level list stays null until
 * then. RequestServerCfg makes a blocking request and writes the answer's popup step into
 * PopupMan.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using UnityEngine;

public class ConfigMan : UnitySingleton<ConfigMan>
{
    private List<LevelConfig> levelConfigs;
    public List<SkinConfig> skinConfigs;
    public BoxRewardConfig boxRewarConfig;

    public void Reload()
    {
        levelConfigs = Load<List<LevelConfig>>("levels");
        skinConfigs = Load<List<SkinConfig>>("skins");
        boxRewarConfig = Load<BoxRewardConfig>("box_reward");
    }

    private T Load<T>(string name)
    {
        return JsonConvert.DeserializeObject<T>(Resources.Load<TextAsset>("Config/" + name).text);
    }

    public int GetMaxLevel()
    {
        return levelConfigs.Count;
    }

    public LevelConfig GetLevelConfig(int level)
    {
        // Levels past the end wrap around: with 10 configs, level 12 reads index 11 % 10 = 1, the
        // second config; level must be 1 or more.
        return levelConfigs[(level - 1) % levelConfigs.Count];
    }

    public SkinConfig GetSkinConfig(int id)
    {
        // Find returns null when no skin has that id.
        return skinConfigs.Find(s => s.id == id);
    }

    /// <summary>
    /// Asks the config server named in Config/server.json for its tunables; an empty address asks
    /// nothing, and a failed request or a bad answer keeps the defaults.
    /// </summary>
    public void RequestServerCfg()
    {
        string url = Load<ServerConfig>("server").url;
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        try
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) })
            {
                // Result blocks until the answer arrives or the 3 s timeout throws, so a slow
                // server stalls the caller for at most about that long.
                var answer = JsonConvert.DeserializeObject<ServerConfig>(client.GetStringAsync(url).Result);
                // An answer without popupStep makes Value throw; the catch below then leaves the
                // current step as it was.
                PopupMan.Instance.currentStep = answer.popupStep.Value;
            }
        }
        catch (Exception e)
        {
            Debug.Log("server config kept at defaults: " + e.Message);
        }
    }

    private class ServerConfig
    {
        public string url;
        public int? popupStep;
    }
}

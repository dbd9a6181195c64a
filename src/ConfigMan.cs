using System.Collections.Generic;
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
        return levelConfigs[(level - 1) % levelConfigs.Count];
    }

    public SkinConfig GetSkinConfig(int id)
    {
        return skinConfigs.Find(s => s.id == id);
    }

    public void RequestServerCfg()
    {
    }
}

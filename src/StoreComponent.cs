/*
 * Skin store dialog. Refresh writes the random-skin cost, hides the random-skin button once every
 * skin is unlocked, and lists all skins in one label. The UpdateDiamonds and UpdateSkin listeners
 * are added in Start and removed in OnDestroy, so changes made elsewhere redraw it while it is
 * open. CreateAndPop refreshes before Popup, so the dialog is filled before Start first runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The skin store: a random skin for diamonds, diamonds for a video, and wearing owned skins.
/// </summary>
public class StoreComponent : MonoBehaviour
{
    public Text lblCost;
    public Text lblSkins;
    public GameObject randomNode;

    void Start()
    {
        UnitySingleton<TTEventDispatcher>.Instance.addEventListener("UpdateDiamonds", OnUpdate);
        UnitySingleton<TTEventDispatcher>.Instance.addEventListener("UpdateSkin", OnUpdate);
    }

    private void OnDestroy()
    {
        UnitySingleton<TTEventDispatcher>.Instance.removeEventListener("UpdateDiamonds", OnUpdate);
        UnitySingleton<TTEventDispatcher>.Instance.removeEventListener("UpdateSkin", OnUpdate);
    }

    void OnUpdate(TTEvent e)
    {
        Refresh();
    }

    // Each skin as id:worn, id:owned or id:locked.
    public void Refresh()
    {
        var playerMan = UnitySingleton<PlayerMan>.Instance;
        var skinConfigs = UnitySingleton<ConfigMan>.Instance.skinConfigs;
        lblCost.text = $"{UnitySingleton<StoreMan>.Instance.GetRandomCostDiamonds()}";
        randomNode.SetActive(!UnitySingleton<GameMan>.Instance.IsSkinAllUnlocked(skinConfigs));
        // Skins 1 to 3, wearing 2 and owning 1, read "1:owned 2:worn 3:locked"; the worn test
        // comes first, so a worn skin never shows as owned.
        lblSkins.text = string.Join(" ", skinConfigs.Select(s => $"{s.id}:" +
            (playerMan.GetCurrentSkinId() == s.id ? "worn" : playerMan.HasSkin(s.id) ? "owned" : "locked")));
    }

    public void RandomClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        var skinConfigs = UnitySingleton<ConfigMan>.Instance.skinConfigs;
        // With every skin unlocked the click only plays the sound.
        if (UnitySingleton<GameMan>.Instance.IsSkinAllUnlocked(skinConfigs)) return;
        // Too few diamonds opens the lack-of-diamonds dialog instead of picking a skin.
        if (UnitySingleton<PlayerMan>.Instance.GetDiamonds() < UnitySingleton<StoreMan>.Instance.GetRandomCostDiamonds())
        {
            LackDiamondsComponent.CreateAndPop(null);
            return;
        }
        var gameMan = UnitySingleton<GameMan>.Instance;
        gameMan.OnRandomSkinOwned(gameMan.GetRandomSkinCfg(skinConfigs));
        Refresh();
    }

    public void WatchAdsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // No callback is passed; the diamond and skin listeners above handle any redraw.
        UnitySingleton<StoreMan>.Instance.CheckAndGetRandomDiamonds("store_diamonds", null);
    }

    public void SkinClicked(int id)
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // Clicking a skin not owned changes nothing but still refreshes.
        if (UnitySingleton<PlayerMan>.Instance.HasSkin(id)) UnitySingleton<PlayerMan>.Instance.SetCurrentSkinId(id);
        Refresh();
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
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/StoreView"));
        var script = go.GetComponent<StoreComponent>();
        script.Refresh();
        script.Popup();
    }
}

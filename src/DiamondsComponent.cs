/*
 * Shows the player's diamond total and animates it on each UpdateDiamonds event, listening from
 * Start until OnDestroy removes the handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiamondsComponent : MonoBehaviour
{
    public Text lblDiamond;

    void Start()
    {
        var numberAnimation = lblDiamond.gameObject.AddComponent<NumberAnimation>();
        numberAnimation.Init("");
        lblDiamond.text = $"{UnitySingleton<PlayerMan>.Instance.GetDiamonds()}";
        UnitySingleton<TTEventDispatcher>.Instance.addEventListener("UpdateDiamonds", OnUpdateDiamonds);

    }

    private void OnDestroy()
    {
        UnitySingleton<TTEventDispatcher>.Instance.removeEventListener("UpdateDiamonds", OnUpdateDiamonds);
    }

    void OnUpdateDiamonds(TTEvent e) {
        var diamonds = (DiamondsUpdate)e.data;

        int to = diamonds.diamonds;
        int delta = diamonds.delta;
        // Counts up from the old total, derived as new minus delta: diamonds 120 with delta 20
        // animates from 100 to 120.
        lblDiamond.GetComponent<NumberAnimation>().PlayNumAnim(to-delta, to, () =>
        {
        });
    }
}

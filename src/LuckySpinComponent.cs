/*
 * Plays a slot-style reveal of a multiplier: InitWith starts a chain of DOTween delays that
 * flashes random values, settles on the given multiplier, then closes and runs the callback.
 * CreateAndPop builds it from the SlotView prefab; spinning begins in InitWith, before Popup is
 * called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LuckySpinComponent : MonoBehaviour
{
    public Text lblMulti;

    System.Action randomEndCallback;

    int multiNum = 1;
    int spinCount;
    int[] range;

    public void InitWith(int multi, int[] r, System.Action endCallback)
    {
        multiNum = multi;
        range = r;

        randomEndCallback = endCallback;

        StartSpinAnim();
    }

    void StartSpinAnim()
    {
        spinCount = 10;
        ShowRandomMulti();
    }

    /// <summary>
    /// With spinCount starting at 10, calls one to nine show random values 0.3 s apart and the
    /// tenth shows multiNum, so closing comes about 3.7 s after InitWith.
    /// </summary>
    void ShowRandomMulti()
    {
        spinCount--;
        if (spinCount <= 0)
        {
            UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("scatter_1");
            lblMulti.text = $"X{multiNum}";
            DOTween.Sequence().AppendInterval(1f).AppendCallback(Close);
            return;
        }
        else
        {
            UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("scatter_1");
            // Integer Random.Range excludes the upper bound, so range {2, 5} gives 2 to 4; range
            // needs at least two entries.
            var multi = UnityEngine.Random.Range(range[0], range[1]);
            lblMulti.text = $"X{multi}";
            DOTween.Sequence().AppendInterval(.3f).AppendCallback(ShowRandomMulti);
        }
    }

    public void Popup() { UnitySingleton<DialogManager>.Instance.Popup(this.gameObject, new Dictionary<string, string>()); }

    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(this.gameObject);
        if (randomEndCallback != null) randomEndCallback();
    }

    public static void CreateAndPop(int multi, int[] range, System.Action endCallback)
    {
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/SlotView"));
        var script = go.GetComponent<LuckySpinComponent>();
        script.InitWith(multi, range, endCallback);
        script.Popup();
    }
}

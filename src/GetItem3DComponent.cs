/*
 * Pops a reward dialog showing a 3D item and a +count label. CreateAndPop loads the GetItem3DView
 * prefab, fills it through InitWith and hands it to DialogManager. The OK button closes the dialog
 * first and then runs the stored callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GetItem3DComponent : MonoBehaviour
{
    public Text itemCount;
    public GameObject itemImage;

    System.Action endAction;

    public void InitWith(Material material, int count, System.Action action)
    {
        endAction = action;
        itemCount.text = $"+{count}";
        // Replaces the whole material array, so the renderer ends up with the given material as
        // its only one.
        itemImage.GetComponent<Renderer>().materials = new Material[] { material };
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("get_items");
    }

    public void OkClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
        if (endAction != null) endAction();
    }

    public void Popup() { UnitySingleton<DialogManager>.Instance.Popup(this.gameObject, new Dictionary<string, string>()); }

    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(this.gameObject);
    }

    public static void CreateAndPop(Material material, int count, System.Action endAction)
    {
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/GetItem3DView"));
        var script = go.GetComponent<GetItem3DComponent>();
        script.InitWith(material, count, endAction);
        script.Popup();
    }
}

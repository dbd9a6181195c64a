/*
 * Handles one key-locked box: InitWith resets it to closed, and BoxClicked spends a key to open it
 * once. Opening draws a random BoxConfig from GameMan, fills in the sprite and count label, plays
 * a sound, dispatches OpenKeyBox, claims the reward through StoreMan and then enables the Animator
 * that Start left disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoxItemComponent : MonoBehaviour
{
    private int idx;
    public GameObject ndItem;
    public GameObject ndBox;
    private BoxConfig data;
    public Image sprItem;
    public Text lbCount;
    public GameObject bg;

    /// <summary>
    /// Set on open and cleared by InitWith; BoxClicked checks it so one box cannot consume a second
    /// key.
    /// </summary>
    bool opened;
    // Use this for initialization
    void Start()
    {
        // 初始动画关闭
        this.gameObject.GetComponent<Animator>().enabled = false;
    }

    public void PlayFlyBoxAnim() {
        opened = true;
        ndItem.SetActive(true);
        data = UnitySingleton<GameMan>.Instance.RandomBox();

        sprItem.sprite = data.GetSprite();
        sprItem.SetNativeSize();

        string tip = $"X{data.count}";
        // Diamond sprites get full scale and skins shrink to 0.8; any other type keeps the scale
        // the image already had.
        switch (data.type)
        {
            case ItemType.DIAMOND: sprItem.gameObject.transform.localScale = Vector3.one; break;
            case ItemType.SKIN: sprItem.gameObject.transform.localScale = Vector3.one*0.8f; break;
        }
        lbCount.text = tip;

        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("open_box");
        UnitySingleton<TTEventDispatcher>.Instance.dispatchEvent("OpenKeyBox", null);
        UnitySingleton<StoreMan>.Instance.ClaimBoxReward(data);

        // 打开动画
        this.gameObject.GetComponent<Animator>().enabled = true;
    }

    public void InitWith(BoxConfig data, int i) {
        opened = false;
        idx = i;
        ndItem.SetActive(false);
        ndBox.SetActive(true);
    }

    public void BoxClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        if (UnitySingleton<PlayerMan>.Instance.player.currentKeyCount > 0 && !opened)
        {
            // reduce key
            UnitySingleton<PlayerMan>.Instance.ReduceCurrentKeyCount();
            PlayFlyBoxAnim();
        }
    }
}

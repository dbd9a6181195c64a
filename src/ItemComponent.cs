/*
 * Shows either the owned count of one item type or a diamond price of 20, refreshed on each
 * UpdateItem event.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemComponent : MonoBehaviour
{
    public ItemType itemType;
    public Text lblItem;
    public GameObject diamondObject;
    public Text lblCostDiamond;
    void Start()
    {
        lblCostDiamond.text = "20";
        // The handler ignores its event, so null works here to draw the initial state; a count of
        // 3 shows x3, a count of 0 shows the diamond price instead.
        OnUpdateItem(null);
        UnitySingleton<TTEventDispatcher>.Instance.addEventListener("UpdateItem", OnUpdateItem);
    }

    private void OnDestroy()
    {
        UnitySingleton<TTEventDispatcher>.Instance.removeEventListener("UpdateItem", OnUpdateItem);
    }

    void OnUpdateItem(TTEvent e) {
        lblItem.gameObject.SetActive(false);
        diamondObject.SetActive(false);
        if (UnitySingleton<PlayerMan>.Instance.GetItemCount(itemType) > 0)
        {
            lblItem.text = $"x{UnitySingleton<PlayerMan>.Instance.GetItemCount(itemType)}";
            lblItem.gameObject.SetActive(true);
        }
        else
        {
            diamondObject.SetActive(true);
        }

    }
}

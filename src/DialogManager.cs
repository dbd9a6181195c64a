/*
 * Keeps the open dialogs in a list. Popup adds and activates one, Close removes and destroys it,
 * and HasDialog first drops entries destroyed some other way so they no longer count as open.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The open dialogs, newest last.
/// </summary>
public class DialogManager : UnitySingleton<DialogManager>
{
    private List<GameObject> dialogs = new List<GameObject>();

    public void Popup(GameObject go, Dictionary<string, string> param)
    {
        dialogs.Add(go);
        go.SetActive(true);
    }

    public void Close(GameObject go)
    {
        dialogs.Remove(go);
        Destroy(go);
    }

    public bool HasDialog()
    {
        dialogs.RemoveAll(d => d == null);
        return dialogs.Count > 0;
    }
}

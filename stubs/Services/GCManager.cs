// Stand-in for Game Center: never available here.
using UnityEngine;

public class GCManager : UnitySingleton<GCManager>
{
    public bool IsGameCenterAvailable()
    {
        Debug.Log("Game Center: not available");
        return false;
    }
}

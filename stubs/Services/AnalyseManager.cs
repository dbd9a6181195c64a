// Stand-in for the analytics SDK: each event is kept as a readable line.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AnalyseManager : UnitySingleton<AnalyseManager>
{
    public List<string> events = new List<string>();

    private void Add(string e)
    {
        events.Add(e);
        Debug.Log("Analytics: " + e);
    }

    public void TrackLoginEvent()
    {
        Add("Login");
    }

    public void TrackEvent(string name, Dictionary<string, string> map)
    {
        Add(name + string.Concat(map.Select(kv => $" {kv.Key}={kv.Value}")));
    }

    public void AddVirtualCurrency(string reason, int amount)
    {
        Add($"earn {reason} {amount}");
    }

    public void ConsumeVirtualCurrency(string item, int count, int amount)
    {
        Add($"spend {item} x{count} {amount}");
    }
}

/*
 * Keeps listeners per event name and calls them in the order they were added. Dispatching a name
 * with no listeners does nothing, adding one handler twice makes it run twice, and removing it
 * takes out one occurrence.
 */
using System;
using System.Collections.Generic;

public class TTEventDispatcher : UnitySingleton<TTEventDispatcher>
{
    private Dictionary<string, List<Action<TTEvent>>> listeners = new Dictionary<string, List<Action<TTEvent>>>();

    public void addEventListener(string name, Action<TTEvent> handler)
    {
        if (!listeners.ContainsKey(name))
        {
            listeners[name] = new List<Action<TTEvent>>();
        }
        listeners[name].Add(handler);
    }

    public void removeEventListener(string name, Action<TTEvent> handler)
    {
        if (listeners.ContainsKey(name))
        {
            listeners[name].Remove(handler);
        }
    }

    public void dispatchEvent(string name, ITTEventData data)
    {
        if (!listeners.ContainsKey(name))
        {
            return;
        }
        var e = new TTEvent(name, data);
        // Iterating a copy lets a handler add or remove listeners during dispatch without breaking
        // the loop; such changes take effect from the next dispatch.
        foreach (var handler in listeners[name].ToArray())
        {
            handler(e);
        }
    }
}

/// <summary>
/// An event's name paired with its payload, as passed to each listener.
/// </summary>
public class TTEvent
{
    public string type;
    public ITTEventData data;

    public TTEvent(string type, ITTEventData data)
    {
        this.type = type;
        this.data = data;
    }
}

/// <summary>
/// Marker for payloads carried by a TTEvent.
/// </summary>
public interface ITTEventData
{
}

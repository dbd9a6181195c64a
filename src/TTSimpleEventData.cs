/// <summary>
/// Event payload holding one integer, as PlayerTrigger sends it.
/// </summary>
public class TTSimpleEventData : ITTEventData
{
    public int intVal;

    public TTSimpleEventData(int intVal)
    {
        this.intVal = intVal;
    }
}

using UnityEngine;

/// <summary>
/// A trigger that dispatches eventName with value when the Player-tagged object enters it.
/// </summary>
public class PlayerTrigger : MonoBehaviour
{
    public string eventName;
    public int value;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            TTEventDispatcher.Instance.dispatchEvent(eventName, new TTSimpleEventData(value));
        }
    }
}

using UnityEngine;

/// <summary>
/// A top piece, gold or key on a cell; the player touching it removes it.
/// </summary>
public class GridComponent : MonoBehaviour
{
    public GridConfig gridConfig;
    public int x;
    public int y;
    public Vector3 cacheVelocity;

    void OnTriggerEnter(Collider other)
    {
        if (!other.gameObject.CompareTag("Player"))
        {
            return;
        }
        if (gameObject.CompareTag("Gold"))
        {
            GameMan.Instance.OnRemoveGold(gameObject);
        }
        else if (gameObject.CompareTag("Key"))
        {
            GameMan.Instance.OnRemoveKey(gameObject);
        }
        else
        {
            GameMan.Instance.OnRemoveGrid(gameObject);
        }
    }
}

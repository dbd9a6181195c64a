using UnityEngine;

/// <summary>
/// One part of a runner level: where the next part starts, where the player spawns, and the
/// part's score goal.
/// </summary>
public class LevelData : MonoBehaviour
{
    public GameObject endOfLevelObject;
    public GameObject playerSpawnPosition;

    public GoalScoreManager getManager()
    {
        return GetComponent<GoalScoreManager>();
    }
}

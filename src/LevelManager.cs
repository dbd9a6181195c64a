/*
 * Persistent singleton that keeps the current level number. It reads the number from PlayerMan at
 * Start, adds one on each completion, saves it back and dispatches "LevelUpdate".
 * LevelPortionCompleted only forwards to subscribers of OnLevelPortionComplete.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    public int levelNumber;
    
    public static LevelManager Instance { get; private set; }
    
    public event System.Action OnLevelPortionComplete;

    private void Awake()
    {
        ValidateSingleton();
    }

    private void Start()
    {
        levelNumber = PlayerMan.Instance.GetLevel();
    }

    public void LevelCompleted()
    {
        levelNumber += 1;
        PlayerMan.Instance.SetLevel(levelNumber);
        TTEventDispatcher.Instance.dispatchEvent("LevelUpdate", null);
    }

    public void LevelPortionCompleted()
    {
        OnLevelPortionComplete?.Invoke();
    }

    #region Helper Methods

    /// <summary>
    /// A later copy destroys its own GameObject, so the first instance is the one that survives
    /// scene loads.
    /// </summary>
    void ValidateSingleton()
    {
        if (Instance != null)
        {
            Destroy(gameObject);

            return;
        }

        Instance = this;

        DontDestroyOnLoad(gameObject);
    }

    #endregion
}

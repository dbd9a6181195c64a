/*
 * Keeps game-state flags and raises start, continue and game-over events for subscribers, together
 * with a score counter that reports each new total and an asset listing level prefabs. GameManager
 * keeps its first instance across scene loads and destroys any later copy.
 */
using System;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public GameObject Player;
    public LevelGenerator levelGenerator;
    public static GameManager Instance { get; private set; }
    public bool isGameOver;
    public bool startGame;
    public bool isFirstPlay;


    public event Action OnGameOver;
    public event Action OnGameStart;
    public event Action OnGameContinue;

    private void Awake() {
        ValidateSingleton();
        isFirstPlay = true;

    }

    public void GameOver() {
        isGameOver = true;
        if (OnGameOver != null)
            OnGameOver();
    }

    public void StartGame() {
        startGame = true;
        // isFirstPlay is set in Awake and cleared on the first start, so only the first play is
        // marked.
        isFirstPlay = false;
        if (OnGameStart != null) {
            OnGameStart();
        }
    }

    public void ContinueGame() {
        if (OnGameContinue != null)
            OnGameContinue();
    }

    private void ValidateSingleton() {

        if (Instance != null) {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
}

public class GoalScoreManager : MonoBehaviour
{
    [SerializeField] private int score;
    [SerializeField] private int scoreNeededToPass;

    public event Action<int> OnScoreChanged;

    public void AddToScore(int scoreToAdd) {
        score += scoreToAdd;
        if (OnScoreChanged != null) {
            OnScoreChanged(score);
        }
    }

    public int GetScoreNeededToPass() {
        return scoreNeededToPass;
    }

    public void SetScoreNeededToPass(int score) {
        scoreNeededToPass = score;
    }
    /// <summary>
    /// Resetting raises no OnScoreChanged, so listeners see the old total until the next
    /// AddToScore.
    /// </summary>
    public void ResetScore() {
        score = 0;
    }
}

[CreateAssetMenu]
public class LevelCreator : ScriptableObject
{
    public GameObject[] levelsToGenerate;
}

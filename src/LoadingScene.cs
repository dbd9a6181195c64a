/*
 * Starts the game logic through LogicMan, then immediately loads the scene named GameScene.
 */
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.SceneManagement;

public class LoadingScene : MonoBehaviour
{
    private void Start()
    {
        LogicMan.Instance.StartGame();
        OnEnterGameScene();
    }

    private void OnEnterGameScene()
    {
        SceneManager.LoadScene("GameScene");
    }
}

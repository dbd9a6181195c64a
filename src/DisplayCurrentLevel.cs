/*
 * Keeps this TextMeshPro label showing LevelManager's level number: it is written in Start and
 * again on each LevelUpdate event, and the listener is removed on destroy.
 */
using TMPro;
using UnityEngine;

public class DisplayCurrentLevel : MonoBehaviour
{
    private TextMeshProUGUI levelDisplayText;

    private void Awake()
    {
        levelDisplayText = GetComponent<TextMeshProUGUI>();
    }

    // Start is called before the first frame update
    private void Start()
    {
        TTEventDispatcher.Instance.addEventListener("LevelUpdate", OnLevelUpdate);
        levelDisplayText.text = LevelManager.Instance.levelNumber.ToString();
    }

    private void OnLevelUpdate(TTEvent e)
    {
        levelDisplayText.text = LevelManager.Instance.levelNumber.ToString();
    }

    private void OnDestroy()
    {
        TTEventDispatcher.Instance.removeEventListener("LevelUpdate", OnLevelUpdate);
    }
}

/*
 * Builds a level at start-up by placing, in order, the parts that the LevelCreator resource lists,
 * then a Success piece after them. Each part is set at the end marker of the part before it, and a
 * random item is placed near each part's start. The levelData field always holds the LevelData of
 * the most recent part, so each step must read its end marker before replacing it. Only the first
 * part sets up the pass score for bonus levels and creates the player, and only when GameManager
 * has none yet.
 */
using UnityEngine;

public class LevelGenerator : MonoBehaviour
{
    [SerializeField]
    private GameObject player;
    [SerializeField]
    private Transform cameraTransform;
    [SerializeField]
    private ProgressBar progressBar;

    private LevelData levelData;
    private int currentLevel;

    // Start is called before the first frame update
    void Start()
    {
        GameManager.Instance.levelGenerator = this;
        GenerateLevelConfig();
    }

    public void GenerateLevelConfig()
    {
        GenerateLevels();
    }
    
    void GenerateLevels()
    {
        // Every fifth config id counts as a bonus level: id 10 gives a pass score of 0, while id 7
        // gives 10.
        GenerateStartingLevel(GetCurrentConfig().id % 5 == 0);

        // The loop stops at the first index past the end of the prefab array, so parts 1 to
        // Length-1 are placed in order. Resources.Load is called again on each check.
        for (int i = 1; GetPrefab(i) != null; i++)
        {
            GenerateRemainingLevels(i);
        }

        GenerateSuccess();
    }

    LevelConfig GetCurrentConfig()
    {
        return ConfigMan.Instance.GetLevelConfig(PlayerMan.Instance.GetLevel());
    }

    GameObject GetPrefab(int index)
    {
        GameObject[] levels = Resources.Load<LevelCreator>("LevelCreator").levelsToGenerate;
        return index < levels.Length ? levels[index] : null;
    }

    void GenerateStartingLevel(bool isBonusLevel)
    {
        Vector3 from = Vector3.zero;

        // levelData is null on the first run, so the first part goes at the origin. If
        // GenerateLevelConfig runs again, the new chain starts at the end marker of the Success
        // piece placed last time.
        if (levelData)
        {
            from = levelData.endOfLevelObject.transform.position;
        }

        // GetPrefab(0) is the first part that the LevelCreator asset names; GetPrefab returns null
        // only past the last one.
        GameObject firstPart = Instantiate(GetPrefab(0), from, transform.rotation);

        // For the first part the item goes 15 units back along z and 2.2 units above the part's
        // start (see GenerateItem).
        GenerateItem(from, true);

        levelData = firstPart.GetComponent<LevelData>();

        if (isBonusLevel)
        {
            levelData.getManager().SetScoreNeededToPass(0);
        }
        else
        {
            levelData.getManager().SetScoreNeededToPass(10);
        }
        

        // The existing player is kept when the level is rebuilt, so the camera is only attached to
        // a newly created player.
        if (!GameManager.Instance.Player)
        {
            GameObject newPlayer = Instantiate(player, levelData.playerSpawnPosition.transform.position, transform.rotation);
            newPlayer.GetComponent<PlayerMovement>().SetCameraTransform(cameraTransform);

            GameManager.Instance.Player = newPlayer;
        }
    }

    void GenerateRemainingLevels(int index)
    {
        GameObject level =
            Instantiate(GetPrefab(index), levelData.endOfLevelObject.transform.position, transform.rotation);

        // x and y are reset and only z is kept. For example, an end marker at (3, 1, -120) puts
        // the next part at (0, 0, -120), so all parts line up along the z axis.
        level.transform.position = new Vector3(0,0,levelData.endOfLevelObject.transform.position.z);

        GenerateItem(level.transform.position, false);

        // This is replaced only after the new part is placed, because the next step reads its end
        // marker.
        levelData = level.GetComponent<LevelData>();

        if (index == 1)
        {
            levelData.getManager().SetScoreNeededToPass(10);
        }
        else
        {
            levelData.getManager().SetScoreNeededToPass(10);
        }
    }

    void GenerateSuccess()
    {
        GameObject level =
            Instantiate(Resources.Load<GameObject>("Prefabs/Success"), levelData.endOfLevelObject.transform.position, transform.rotation);

        level.transform.position = new Vector3(0,0,levelData.endOfLevelObject.transform.position.z);

        levelData = level.GetComponent<LevelData>();
    }

    int GetRandomItemId()
    {
        // The integer Random.Range excludes its upper bound, so this returns 0 to 3, which selects
        // the prefabs Item0 to Item3.
        return Random.Range(0, 4);
    }
    
    

    void GenerateItem(Vector3 startPosition, bool isFirstStage)
    {
        // With a part starting at z = -120, a later part gets its item at z = -130 and the first
        // part at z = -135, both 2.2 units up.
        int offsetZ = -10;

        if (isFirstStage)
        {
            offsetZ = -15;
        }

        Vector3 position = new Vector3(startPosition.x, startPosition.y + 2.2f, startPosition.z + offsetZ);

        Instantiate(Resources.Load<GameObject>("Prefabs/Items/Item" + GetRandomItemId()), position, transform.rotation);
    }
}

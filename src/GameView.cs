/*
 * Runs one level of a block-rolling puzzle. It builds the floor from the level's grid configs,
 * rolls the player block 90 degrees per swipe, and removes cells when OnRemoveGrid or OnRemoveGold
 * is called. The level ends when no cells remain, when a gold level's timer runs out, or when a
 * roll leaves no floor under the player. Start reads the config and the gold flag before Init,
 * because InitGrids and GenerateKey depend on both. gameStep goes from TapToStart to Start after
 * OnStartClicked's camera tween, and to End on a win or a fall; Update runs timers and touch input
 * only in Start, while FixedUpdate animates rolls in Start and End. The stopped flag, set by the
 * pause paths, freezes both loops until ResumeGame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class GameView : MonoBehaviour
{
    public GameObject tapToStart; // 待机文字
    public GameObject gridContainer;
    public GameObject topUI;
    public Text startLevelText;
    public Text endLevelText;
    public Image audioImage;
    public Image vibrateImage;
    public Image levelProgress;
    public Animator canvasAnimator;
    public GameObject fps;
    public GameObject successEffect;
    public GameObject newSkinReminder;
    public Camera gameCamera;
    public GameObject handGuide;
    public GameObject skipNode;
#pragma warning disable 0414
    private int lifeCount = 3;
    public List<GameObject> itemList;
    /// <summary>
    /// Bodies whose velocities PauseGame caches and ResumeGame restores; GetBallCount reports how
    /// many there are.
    /// </summary>
    public List<GameObject> ballList;
#pragma warning restore 0414
    public GameObject logo;
#pragma warning disable 0414
    private Vector3 startPosition;
#pragma warning restore 0414
    private Quaternion startRotation;
    private Vector3 startScale;
    private GameStep gameStep; // 游戏状态
    private Vector2 lastMousePosition; // 上一帧的鼠标位置
    private bool hasMouseLastPosition;
    private float GAME_WIDTH = 19;
    private List<GridConfig> gridConfigList = new List<GridConfig>();
    /// <summary>
    /// Camera position captured in OnStartClicked just before the zoom tween; ShowSuccessView
    /// tweens the camera back to it.
    /// </summary>
    private Vector3 startCameraPosition;
    /// <summary>
    /// Top-layer cell objects still in play; OnRemoveGrid and OnRemoveGold shrink it, and an empty
    /// list means the level is cleared.
    /// </summary>
    private List<GameObject> grids = new List<GameObject>();
    /// <summary>
    /// Every cell coordinate the level defines, left true even after its object is removed, so
    /// CheckOutGrid only ever lists positions outside the layout.
    /// </summary>
    private Dictionary<Vector2, bool> gridMap = new Dictionary<Vector2, bool>();
#pragma warning disable 0414
    /// <summary>
    /// Empty positions bordering the layout, each listed once; GenerateKey may place a key on one
    /// of them.
    /// </summary>
    private List<Vector2> outGridList = new List<Vector2>();
#pragma warning restore 0414

    public List<Material> materials;
    public Material wallMaterial;
    public Material whiteMaterial;

    private LevelConfig config;
#pragma warning disable 0414
    private string lastDirection = "";
#pragma warning restore 0414
    public GameObject keyContainer;
    public Camera mCamera;
    /// <summary>
    /// Key icons in the HUD; UpdateKey shows the first currentKeyCount of them.
    /// </summary>
    public List<GameObject> keyList = new List<GameObject>();

    void Start()
    {
        // 订阅事件
        TTEventDispatcher.Instance.addEventListener("GameHide", OnGameHide);
        TTEventDispatcher.Instance.addEventListener("UpdateSkin", OnUpdateSkin);
        TTEventDispatcher.Instance.addEventListener("UpdateDiamonds", OnUpdateDiamonds);

        // 设置MainView
        GameMan.Instance.InitGameView(this);
        config = GameMan.Instance.GetLevelConfig();
        // Every fifth level id is a gold level, e.g. ids 5 and 10; it must be set before Init
        // because InitGrids and GenerateKey read it.
        GameMan.Instance.SetGoldLevel(config.id % 5 == 0);
        // 刘海屏
        if (Utils.Instance.IsNotchScreen())
        {
            var topRect = topUI.GetComponent<RectTransform>();
            topRect.anchoredPosition = new Vector2(topRect.anchoredPosition.x, topRect.anchoredPosition.y - 70);
        }

        Init();
        // game start
        GameMan.Instance.OnGameStart();
        UnitySingleton<AdsManager>.Instance.ShowBannerAd("bottom");
    }

    private void OnDestroy()
    {
        TTEventDispatcher.Instance.removeEventListener("UpdateDiamonds", OnUpdateDiamonds);
        TTEventDispatcher.Instance.removeEventListener("GameHide", OnGameHide);
        TTEventDispatcher.Instance.removeEventListener("UpdateSkin", OnUpdateSkin);
        UnitySingleton<GameMan>.Instance.InitGameView(null);
        UnitySingleton<AudioPlayer>.Instance.ClearAll();
        GC.Collect();
    }

    private void OnGameHide(TTEvent e)
    {
        // Only a running level is paused when the game is hidden, and TryShowPause skips it when
        // already stopped, so a second pause dialog does not open.
        if (gameStep == GameStep.Start) TryShowPause();
    }

    private void TryShowPause()
    {
        if (!stopped) DoPause();
    }

    private void OnUpdateSkin(TTEvent e)
    {
    }

    private void UpdateKey()
    {
        var count = PlayerMan.Instance.player.currentKeyCount;
        // Icon i stays visible only while i is below the key count, e.g. a count of 2 with three
        // icons shows the first two.
        for (var i = 0; i < keyList.Count; i++) keyList[i].SetActive(count > i);
    }

    private void OnUpdateDiamonds(TTEvent e)
    {
        RefreshSkinReminder();
    }

    private void RefreshSkinReminder()
    {
        // Hiding first leaves the reminder matching the current CanShowSkinReminder result either
        // way.
        newSkinReminder.SetActive(false);
        if (GameMan.Instance.CanShowSkinReminder()) newSkinReminder.SetActive(true);
    }

    private void Init()
    {
        // Raises the camera and pulls it back in proportion to how far the board width exceeds 8,
        // e.g. width 10 raises it by 2 and moves it back by 1, while width 8 leaves it in place.
        gameCamera.transform.position = gameCamera.transform.position +
                                        new Vector3(0, config.width - 8, -(config.width - 8) * 0.5f);
        InitGrids();
        InitView();
        GenerateKey();
        UpdateKey();
        fps.SetActive(false);
        ndDebug.SetActive(false);
        successEffect.SetActive(false);
        // Until OnStartClicked finishes its tween, Update neither reads input nor advances the
        // timer.
        gameStep = GameStep.TapToStart;
    }

    private void InitView()
    {
        UpdateLevelProgress();
        RefreshSkinReminder();
        startLevelText.text = "" + PlayerMan.Instance.GetLevel();
        endLevelText.text = "" + (PlayerMan.Instance.GetLevel() + 1);

        handGuide.SetActive(false);
        skipNode.SetActive(false);
        ndGold.SetActive(false);
    }

    private void InitGrids()
    {
        var gridPrefab = Resources.Load<GameObject>("Prefabs/Grid");

        ndGold.SetActive(false);
        var topGridPath = "Prefabs/TopGrid";

        if (GameMan.Instance.IsGoldLevel())
        {
            topGridPath = "Prefabs/TopGold";
        }

        var topGridPrefab = Resources.Load<GameObject>(topGridPath);
        gridConfigList = config.GetGridConfigs();
        var w = config.width; // 游戏范围
        var h = config.height;
        // minX starts high so any real cell x replaces it; together with maxY it picks the
        // player's spawn cell.
        var minX = 1000;
        var maxY = 0;
        var scale = Vector3.one; // 小块大小

        for (var i = 0; i < gridConfigList.Count; i++)
        {
            var gridConfig = gridConfigList[i];
            for (var x = gridConfig.x; x < gridConfig.x + gridConfig.width; x++)
            {
                for (var y = gridConfig.y; y < gridConfig.y + gridConfig.height; y++)
                {
                    // Converts cell coordinates to world space centred on the board, e.g. w 10, h
                    // 12 and cell (3, 5) give (-1.5, 0, -1); z gets no half-cell offset.
                    var pos = new Vector3(x - w * 0.5f + 0.5f, 0, y - h * 0.5f);
                    var grid = Instantiate(gridPrefab, pos, Quaternion.identity);
                    // The colour index wraps by the material count, e.g. colour 5 with four
                    // materials uses materials[0].
                    grid.GetComponent<Renderer>().materials =
                        new[] { materials[(gridConfig.color - 1) % materials.Count] };
                    grid.transform.localScale = scale;
                    grid.transform.SetParent(gridContainer.transform);
                    // Each cell gets a second object one unit higher; this top object carries the
                    // GridComponent and is the one grids tracks and removal destroys.
                    grid = Instantiate(topGridPrefab, pos + new Vector3(0, 1, 0), Quaternion.identity);
                    grid.GetComponent<Renderer>().materials = new[] { wallMaterial };
                    grid.transform.localScale = scale;
                    grid.transform.SetParent(gridContainer.transform);
                    var gridComponent = grid.GetComponent<GridComponent>();
                    gridComponent.gridConfig = gridConfig;
                    gridComponent.x = x;
                    gridComponent.y = y;
                    grids.Add(grid);
                    // Marks the coordinate as part of the layout so the next pass can tell layout
                    // cells from empty neighbours.
                    gridMap[new Vector2(x, y)] = true;
                    if (maxY < y) maxY = y;
                }
            }
        }

        // 计算范围外的格子
        for (var i = 0; i < gridConfigList.Count; i++)
        {
            var gridConfig = gridConfigList[i];
            for (var x = gridConfig.x; x < gridConfig.x + gridConfig.width; x++)
            {
                for (var y = gridConfig.y; y < gridConfig.y + gridConfig.height; y++)
                {
                    // This runs as a second pass because gridMap must hold every cell before
                    // neighbours are tested; testing during placement would list cells that are
                    // added later as outside.
                    CheckOutGrid(x, y);
                    // Keeps the smallest x among the cells in the highest row.
                    if (y == maxY && minX > x) minX = x;
                }
            }
        }

        // Spawns the player one column right of that leftmost top-row cell at height 1, e.g. minX
        // 2, maxY 9, w 10 and h 12 give (-1.5, 1, 3).
        var newPos = new Vector3(minX + 1 - w * 0.5f + 0.5f, 1f, maxY - h * 0.5f);
        player.transform.position = newPos;
        // The spawn counts as the first safe pose, so a revive before any successful roll returns
        // the player here.
        lastSuccessPosition = player.transform.position;
        lastSuccessRotation = player.transform.localRotation;
        // Number of cells at the start, used as the denominator of GetLevelProgress.
        startGridCount = grids.Count;
    }

    private void CheckOutGrid(int x, int y)
    {
        // Only the four orthogonal neighbours are checked; diagonals are never listed.
        var list = new List<Vector2>();
        list.Add(new Vector2(x + 1, y));
        list.Add(new Vector2(x - 1, y));
        list.Add(new Vector2(x, y - 1));
        list.Add(new Vector2(x, y + 1));
        for (var i = 0; i < list.Count; i++)
            if (!gridMap.ContainsKey(list[i]) && !outGridList.Contains(list[i]))
                outGridList.Add(list[i]);
    }

    private void GenerateKey()
    {
        if (GameMan.Instance.IsGoldLevel()) return; // 金币关卡不允许生成钥匙
        if (PlayerMan.Instance.IsKeyColledted(config.id)) return; // 钥匙只可以领取一次。已经领取了，就不让领取了。
        // Draws 0 to 69 out of 100 spawn a key at all.
        if (Random.Range(0, 100) < 70)
        {
            // 如果超过20关。有30%的概率出现在空白处
            var isInBlank = false;
            // This second draw passes for values 71 to 99.
            if (config.id > 20 && Random.Range(0, 100) > 70) isInBlank = true;
            var pos = new Vector3();
            GameObject grid = null;
            GameObject key;
            if (isInBlank)
            {
                var rndIdx = Random.Range(0, outGridList.Count);
                var v2 = outGridList[rndIdx];
                // Blank positions use the same centring as cells but sit at height 1.3.
                pos = new Vector3(v2.x - config.width * 0.5f + 0.5f, 1.3f, v2.y - config.height * 0.5f);
            }
            else
            {
                var rndIdx = Random.Range(0, grids.Count);
                grid = grids[rndIdx];
                // Places the key one unit above the chosen top cell.
                pos = grid.transform.position + new Vector3(0, 1, 0);
            }

            key = Instantiate(Resources.Load<GameObject>("Prefabs/Key"), pos, Quaternion.identity);
            key.transform.SetParent(gridContainer.transform);
            this.key = key;
            // Only a key resting on a cell records that cell's coordinates, so OnRemoveGrid can
            // collect it when the cell goes; a key in a blank spot is collected only through
            // OnRemoveKey.
            if (!isInBlank && grid)
            {
                var keyGridComponent = key.AddComponent<GridComponent>();
                var gridComponent = grid.GetComponent<GridComponent>();
                keyGridComponent.x = gridComponent.x;
                keyGridComponent.y = gridComponent.y;
                this.keyGridComponent = keyGridComponent;
            }
        }
    }

    private void CheckAndRemoveKey()
    {
        // keyEntered makes the timeout fire once per level.
        if (keyEntered) return;
        if (elpasedTime > 10 && key) // 超过10秒消失
        {
            keyEntered = true;
            // 此处做出动画效果。要在动画执行完成之后再执行下面的语句
            var seq = DOTween.Sequence();
            // Four one-second yoyo loops toward 0.7 scale, about four seconds in all, play before
            // the callback destroys the key and clears both references.
            seq.Append(key.transform.DOScale(Vector3.one * 0.7f, 1).SetLoops(4, LoopType.Yoyo)).AppendCallback(() =>
            {
                Destroy(key);
                key = null;
                keyGridComponent = null;
            });
        }
    }

    public bool CanShowCollisionParticle()
    {
        // Collision particles stop once the level has ended.
        return gameStep != GameStep.End;
    }

    public void OnRemoveGrid(GameObject grid)
    {
        // The Contains check makes repeat calls for the same cell do nothing, so the sound, key
        // check and destroy happen once per cell.
        if (grids.Contains(grid))
        {
            grids.Remove(grid);
            ShowCollisionAudio();
            if (keyGridComponent != null)
            {
                var gridComponent = grid.GetComponent<GridComponent>();
                // The key is collected when the removed cell's coordinates match the ones recorded
                // for the key.
                if (gridComponent.x == keyGridComponent.x && gridComponent.y == keyGridComponent.y)
                    // 触发机关
                    CollectKey(keyGridComponent.gameObject);
            }

            Destroy(grid);
        }
    }

    private int goldCount;
    private GridComponent keyGridComponent;
    private GameObject key;
    private bool collected;
    private bool keyEntered;

    public void OnRemoveGold(GameObject grid)
    {
        if (grids.Contains(grid))
        {
            grids.Remove(grid);
            Destroy(grid);
            // Gold removals are counted here and passed to the win result in DelayShowWin.
            goldCount++;
            ShowGoldAudio();
        }
    }

    public void OnRemoveKey(GameObject obj)
    {
        CollectKey(obj);
    }

    /// <summary>
    /// Set true by each MovePlayer and cleared by the first sound, so one roll plays at most one
    /// removal sound and vibration, however many cells it hits.
    /// </summary>
    private bool canAudio;

    private void ShowGoldAudio()
    {
        if (canAudio)
        {
            canAudio = false;
            UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("add_diamonds");
            UnitySingleton<AudioPlayer>.Instance.Vibrate("light");
        }
    }

    private void ShowCollisionAudio()
    {
        if (canAudio)
        {
            canAudio = false;
            UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("rotate_around");
            UnitySingleton<AudioPlayer>.Instance.Vibrate("light");
        }
    }

    private void UpdateLevelProgress()
    {
        levelProgress.fillAmount = GetLevelProgress();
    }

    /// <summary>
    /// Seconds a gold level lasts; CheckGameOver ends the level once elpasedTime passes this.
    /// </summary>
    private float goldLevelCountDown = 30;

    private void UpdateGoldLevelProgress()
    {
        // The remaining seconds are truncated by the int cast, e.g. 30 - 12.7 = 17.3 shows as 17.
        lblCountDown.text = Utils.Instance.GetFormatTime((int)(goldLevelCountDown - elpasedTime)) ?? "";
    }

    private void UpdateGuideHand()
    {
        // Shows the hand once, after one second of play, and only for players not yet marked as
        // guided.
        if (!showedHandGuide && !PlayerMan.Instance.player.guided && elpasedTime > 1)
        {
            handGuide.SetActive(true);
            showedHandGuide = true;
        }
    }

    private void UpdateAudio()
    {
        var uiAtlas = Resources.Load<SpriteAtlas>("UI");
        if (UnitySingleton<AudioPlayer>.Instance.IsEffectOn())
            audioImage.sprite = uiAtlas.GetSprite("button_sound_on");
        else
            audioImage.sprite = uiAtlas.GetSprite("button_sound_off");
    }

    private void UpdateVibrate()
    {
        var uiAtlas = Resources.Load<SpriteAtlas>("UI");
        if (UnitySingleton<AudioPlayer>.Instance.IsVibrateOn())
            vibrateImage.sprite = uiAtlas.GetSprite("button_shake_on");
        else
            vibrateImage.sprite = uiAtlas.GetSprite("button_shake_off");
    }

    private float GetLevelProgress()
    {
        // Fraction of cells cleared, e.g. 40 cells at the start with 10 left gives 0.75.
        return 1 - (1f * grids.Count / startGridCount);
    }

    private void CheckGameOver()
    {
        // Both checks can run in the same frame; ShowSuccessView sets gameStep to End, so later
        // frames stop calling this, and a second call returns at once.
        if (grids.Count <= 0) ShowSuccessView();

        if (GameMan.Instance.IsGoldLevel() && goldLevelCountDown < elpasedTime) ShowSuccessView();
    }

    private void ShowSuccessView()
    {
        // The End guard makes repeated calls harmless, so a win detected twice runs the tween and
        // the reward once.
        if (gameStep == GameStep.End) return;
        gameStep = GameStep.End;
        gameCamera.GetComponent<CameraFlow>().StopFlow();
        // 此处做出动画效果。要在动画执行完成之后再执行下面的语句
        DOTween.Sequence().Append(gameCamera.transform.DOMove(startCameraPosition, 0.3f)).AppendInterval(1).AppendCallback(() =>
        {
            successEffect.SetActive(true);
            UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("level_win");
            UnitySingleton<AudioPlayer>.Instance.VibrateShort();
            UnitySingleton<GameMan>.Instance.OnGameWin();
            StartCoroutine(DelayShowWin());
        });
    }

    private void ShowFailView()
    {
        // 获得时间之后就不显示失败界面了
        if (GameMan.Instance.IsGoldLevel())
        {
            // On a gold level a fall ends the run as a win, keeping the gold already counted.
            ShowSuccessView();
            return;
        }

        gameCamera.GetComponent<CameraFlow>().StopFlow();
        // End stops Update's timer and input, while FixedUpdate still finishes any roll in
        // progress.
        gameStep = GameStep.End;
        UnitySingleton<GameMan>.Instance.OnGameEnd();
        StartCoroutine(DelayShowFail());
    }

    private IEnumerator DelayShowFail()
    {
        yield return new WaitForSeconds(0.6f);
        UnitySingleton<AdsManager>.Instance.ShowBannerAd("bottom");
        // Opens a result dialog with a revive callback; only a true result resumes play.
        ResultComponent.CreateAndPop(false, 0, revived =>
        {
            if (revived) OnRevived();
        });
    }

    private void OnRevived()
    {
        UnitySingleton<AdsManager>.Instance.RemoveBannerAd("bottom");
        // Makes the body kinematic again, undoing the physics fall started in OnMovePlayerEnd,
        // before it is moved back.
        player.GetComponent<Rigidbody>().isKinematic = true;
        // Restores the last pose that had floor beneath it.
        player.transform.position = lastSuccessPosition;
        player.transform.localRotation = lastSuccessRotation;
        gameCamera.GetComponent<CameraFlow>().StartFlow();
        gameStep = GameStep.Start;
    }

    private IEnumerator DelayShowWin()
    {
        yield return new WaitForSeconds(1.5f);
        UnitySingleton<AdsManager>.Instance.ShowBannerAd("bottom");
        ResultComponent.CreateAndPop(true, goldCount);
    }

    private void Update()
    {
        // While paused, neither the timer nor input advances.
        if (stopped) return;
        switch (gameStep)
        {
            case GameStep.Start:
                // The timer, game-over check and progress updates run before the dialog check, so
                // time keeps passing while a dialog is open.
                elpasedTime += Time.deltaTime;
                CheckGameOver();
                UpdateLevelProgress();
                UpdateGoldLevelProgress();
                CheckAndRemoveKey();
                if (HasTopUI()) break; // 在弹框的时候不允许进行操作，比如结算界面
                if (Input.touchCount > 0)
                {
                    var phase = Input.GetTouch(0).phase;
                    switch (phase)
                    {
                        case TouchPhase.Moved:
                            var deltaPostion = Input.GetTouch(0).deltaPosition;
                            var xMove = Math.Abs(deltaPostion.x);
                            var yMove = Math.Abs(deltaPostion.y);
                            // Movement of more than 3 pixels in a frame starts a roll along the
                            // larger axis, e.g. delta (5, -2) rolls right, and a tie goes to the
                            // vertical axis. Smaller moves only repeat the last direction when
                            // continuous rolling is on.
                            if (xMove > 3 || yMove > 3)
                            {
                                if (xMove > yMove)
                                {
                                    // 横屏优先级更高
                                    if (deltaPostion.x > 0)
                                        MovePlayer("right");
                                    else
                                        MovePlayer("left");
                                }
                                else
                                {
                                    if (deltaPostion.y > 0)
                                        MovePlayer("back");
                                    else
                                        MovePlayer("front");
                                }
                            }
                            else if (canMove)
                            {
                                MovePlayer(lastDirection);
                            }

                            break;
                        case TouchPhase.Stationary:
                            // Holding still keeps rolling the same way on continuous levels;
                            // MovePlayer ignores the call until the current roll ends.
                            if (canMove) MovePlayer(lastDirection);
                            break;
                        case TouchPhase.Ended:
                        case TouchPhase.Canceled:
                        case TouchPhase.Began:
                            // Lifting, cancelling or starting a touch stops continuous rolling
                            // until the next roll sets canMove again.
                            canMove = false;
                            break;
                    }
                }

                break;
            case GameStep.Revive:
                gameStep = GameStep.PreStart;
                break;
        }
    }

    private bool isMoving;
    /// <summary>
    /// Pivot, axis, signed speed and target are set by MovePlayer and consumed by
    /// RotateAroundPlayer, with elpasedAngle accumulating toward targetAngle.
    /// </summary>
    private Vector3 rotatePos;
    private Vector3 rotateAxis;
    private float angleSpeed;
    private float targetAngle = 0;
    private float elpasedAngle = 0;
    /// <summary>
    /// Last pose confirmed to have floor beneath it, used by OnRevived.
    /// </summary>
    private Vector3 lastSuccessPosition;
    private Quaternion lastSuccessRotation;
    /// <summary>
    /// True on continuous-roll levels once a roll starts; it lets held touches repeat
    /// lastDirection.
    /// </summary>
    private bool canMove;
    public GameObject player;
    public GameObject ndGold;
    public Text lblCountDown;
    public GameObject ndDebug;

    private void FixedUpdate()
    {
        if (stopped) return;
        switch (gameStep)
        {
            case GameStep.Start:
            case GameStep.End:
                // Rolls keep animating during End, so a roll that is under way when the level ends
                // still completes.
                RotateAroundPlayer();
                break;
        }
    }

    private void RotateAroundPlayer()
    {
        if (isMoving)
        {
            // Inside FixedUpdate, Time.deltaTime is the fixed step, so each step turns by the same
            // amount.
            var angle = angleSpeed * Time.deltaTime;
            elpasedAngle += angle;
            // The sign test covers both directions, and the overshooting step is cut to the
            // remainder: at 350 deg/s and 0.02 s each step turns 7, so after 13 steps (91) the
            // last one turns 90 - 84 = 6 and lands exactly on 90.
            if ((targetAngle < 0 && elpasedAngle < targetAngle) ||
                (targetAngle > 0 && elpasedAngle > targetAngle))
            {
                angle = targetAngle - (elpasedAngle - angle);
                player.transform.RotateAround(rotatePos, rotateAxis, angle);
                isMoving = false;
                // Only a roll that lands on floor becomes the new safe pose.
                if (OnMovePlayerEnd())
                {
                    lastSuccessPosition = player.transform.position;
                    lastSuccessRotation = player.transform.localRotation;
                }
            }
            else
            {
                player.transform.RotateAround(rotatePos, rotateAxis, angle);
            }
        }
    }

    private bool OnMovePlayerEnd()
    {
        var layerMask = 1 << 9; // Grid layer
        var pos = player.transform.position;
        var boundsSize = player.GetComponent<BoxCollider>().bounds.size; // 包围盒的大小
        var h = 2;
        // Casts 2 units down from the centre and from two opposite corners inset to 40% of the
        // box; a hit from any one of them counts as standing, so a partial overhang still lands.
        if (Physics.Raycast(pos - new Vector3(boundsSize.x * 0.4f, 0, boundsSize.z * 0.4f), Vector3.down, h, layerMask))
        {
            return true;
        }

        if (Physics.Raycast(pos + new Vector3(boundsSize.x * 0.4f, 0, boundsSize.z * 0.4f), Vector3.down, h, layerMask))
        {
            return true;
        }

        if (Physics.Raycast(pos, Vector3.down, h, layerMask))
        {
            return true;
        }

        // With no floor found, the body is handed to physics so it falls, and the level fails.
        player.GetComponent<Rigidbody>().isKinematic = false;
        ShowFailView();
        return false;
    }

    public void MovePlayer(string direction)
    {
        // A roll in progress blocks new ones, so input during a roll is dropped.
        if (isMoving) return;
        // From Constant.ContinuousFlipLevel on, holding a touch keeps rolling.
        if (config.id >= Constant.ContinuousFlipLevel) canMove = true;
        lastDirection = direction;
        if (PlayerMan.Instance.GetLevel() == 1) handGuide.SetActive(false);
        // Re-arms the removal sound for this roll.
        canAudio = true;
        isMoving = true;
        elpasedAngle = 0;
        var pos = player.transform.position;
        var boundsSize = player.GetComponent<BoxCollider>().bounds.size; // 包围盒的大小
        // This local speed shadows the field; each branch stores it with the sign of its target
        // angle.
        var angleSpeed = 350; // 角度/s
        if (direction == "left")
        {
            // Left pivots on the bottom-left edge around +z by +90 and right mirrors it at -90;
            // front and back pivot on the bottom near and far edges around x.
            rotatePos = new Vector3(pos.x - boundsSize.x * 0.5f, pos.y - boundsSize.y * 0.5f, pos.z); // 底部左边的顶点
            rotateAxis = new Vector3(0, 0, 1);
            this.angleSpeed = angleSpeed;
            targetAngle = 90;
        }
        else if (direction == "right")
        {
            rotatePos = new Vector3(pos.x + boundsSize.x * 0.5f, pos.y - boundsSize.y * 0.5f, pos.z); // 底部右边的顶点
            rotateAxis = new Vector3(0, 0, 1);
            this.angleSpeed = -angleSpeed;
            targetAngle = -90;
        }
        else if (direction == "front")
        {
            rotatePos = new Vector3(pos.x, pos.y - boundsSize.y * 0.5f, pos.z - boundsSize.z * 0.5f);
            rotateAxis = new Vector3(1, 0, 0);
            this.angleSpeed = -angleSpeed;
            targetAngle = -90;
        }
        else if (direction == "back")
        {
            rotatePos = new Vector3(pos.x, pos.y - boundsSize.y * 0.5f, pos.z + boundsSize.z * 0.5f);
            rotateAxis = new Vector3(1, 0, 0);
            this.angleSpeed = angleSpeed;
            targetAngle = 90;
        }
    }


    public bool HasTopUI()
    {
        // Any open dialog counts, which blocks touch input in Update.
        return UnitySingleton<DialogManager>.Instance.HasDialog();
    }

    /// <summary>
    /// Set by PauseGame and cleared by ResumeGame; it gates both Update and FixedUpdate.
    /// </summary>
    private bool stopped;
    private float lastCheckTime;
    private int startGridCount;
    private float lastPlayTime;
    private bool showedHandGuide;
    private float elpasedTime;

    private void PauseGame()
    {
        // Does nothing when already paused or after the level has ended.
        if (stopped) return;
        if (gameStep == GameStep.End) return;
        stopped = true;
        // 禁止物体运动
        foreach (var ball in ballList)
        {
            // Each velocity is cached on the body's GridComponent before the body becomes
            // kinematic, so ResumeGame can restore it.
            ball.GetComponent<GridComponent>().cacheVelocity = ball.GetComponent<Rigidbody>().velocity;
            ball.GetComponent<Rigidbody>().isKinematic = true;
        }
    }

    private void ResumeGame()
    {
        if (!stopped) return;
        stopped = false;
        // 恢复物体运动
        foreach (var ball in ballList)
        {
            // The body is made non-kinematic first so that the restored velocity takes effect.
            ball.GetComponent<Rigidbody>().isKinematic = false;
            ball.GetComponent<Rigidbody>().velocity = ball.GetComponent<GridComponent>().cacheVelocity;
        }
    }

    public void OnStartClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        canvasAnimator.SetTrigger("CloseUI");
        tapToStart.SetActive(false);
        newSkinReminder.SetActive(false);
        // The skip button appears only after at least one failure.
        if (GameMan.Instance.GetFailCount() >= 1)
            skipNode.SetActive(true);
        else
            skipNode.SetActive(false);

        logo.SetActive(false);
        // Captured before the zoom so ShowSuccessView can return to it.
        startCameraPosition = gameCamera.transform.position;
        UnitySingleton<AdsManager>.Instance.RemoveBannerAd("bottom");
        // 此处做出动画效果。要在动画执行完成之后再执行下面的语句
        DOTween.Sequence().Append(gameCamera.transform.DOMove(
            new Vector3(player.transform.position.x,
                gameCamera.transform.position.y - config.width * 0.8f,
                gameCamera.transform.position.z + config.width * 0.7f),
            0.5f)).AppendCallback(() =>
        {
            if (PlayerMan.Instance.GetLevel() == 1) handGuide.SetActive(true);
            gameCamera.GetComponent<CameraFlow>().StartFlow();
            gameStep = GameStep.Start;
            if (GameMan.Instance.IsGoldLevel())
            {
                ndGold.SetActive(true);
                UpdateGoldLevelProgress();
            }
        });
    }

    public int GetBallCount()
    {
        return ballList.Count;
    }

    public void CollectKey(GameObject obj)
    {
        // collected makes a key count once, whether it is reached through OnRemoveGrid or
        // OnRemoveKey.
        if (collected) return;
        collected = true;
        key = null;
        PlayerMan.Instance.AddCurrentKeyCount();
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("get_key");
        var keyAnimPrefab = Resources.Load<GameObject>("Prefabs/KeyAnim");
        var keyObj = Instantiate(keyAnimPrefab, Vector3.zero, Quaternion.identity);
        keyObj.transform.SetParent(keyContainer.transform);
        keyObj.transform.localScale = Vector3.one;
        // Converts the key's world position to a screen point so the UI copy starts where the key
        // was seen.
        keyObj.transform.position = mCamera.WorldToScreenPoint(obj.transform.position);

        // 飞行到最终位置之后，update key
        var dstPos = keyContainer.transform.position;
        Destroy(obj);
        // After a 0.5 s flight the HUD icons refresh, and then the flying copy is destroyed.
        DOTween.Sequence().Append(keyObj.transform.DOMove(dstPos, 0.5f)).AppendCallback(UpdateKey)
            .AppendCallback(() => { Destroy(keyObj); });
        // Recording the level makes GenerateKey skip it on later plays.
        PlayerMan.Instance.AddKeyCollectedLevel(config.id);
    }

    public void OnSettingClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        SettingComponent.CreateAndPop();
    }

    public void OnClearClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // Erases every stored PlayerPrefs value.
        PlayerPrefs.DeleteAll();
    }

    public void OnAudioClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        UnitySingleton<AudioPlayer>.Instance.SetEffectOn(!UnitySingleton<AudioPlayer>.Instance.IsEffectOn());
        UpdateAudio();
    }

    public void OnVibrateClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        UnitySingleton<AudioPlayer>.Instance.SetVibrateOn(!UnitySingleton<AudioPlayer>.Instance.IsVibrateOn());
        UpdateVibrate();
    }

    public void OnSkinClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        newSkinReminder.SetActive(false);
        PlayerMan.Instance.SetSkinGuided();
        StoreComponent.CreateAndPop();
    }


    public void OnPauseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        DoPause();
    }

    public void OnSkipClicked()
    {
        // 此处播放一个视频
        PauseGame();
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // The game stays paused while the video runs; a reward skips the level, and any other
        // outcome resumes play.
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("skip", rewarded =>
        {
            if (rewarded)
            {
                UnitySingleton<GameMan>.Instance.SkipLevel();
            }
            else
            {
                ResumeGame();
            }
        });
    }

    private void DoPause()
    {
        PauseGame();
        // ResumeGame is passed as the dialog's confirm callback.
        NoticeComponent.CreateAndPopYes(I2.Loc.LocalizationManager.GetTranslation("game_paused"), ResumeGame);
    }
}

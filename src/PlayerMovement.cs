/*
 * Moves the player's Rigidbody forward along negative z on each physics step once the game starts.
 * A one-finger swipe steers it sideways, x is kept within set limits, and the camera follows on z.
 * It listens to dispatcher events: a box hit stops movement and ends the active item after 1.5 s,
 * and an item pickup applies that item's effect. SetCameraTransform must be called before the game
 * starts, because HandleGameStart reads the camera position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    [SerializeField]
    private Rigidbody rb;
    [SerializeField]
    private float forwardMoveSpeed;
    [SerializeField]
    private float horizontalSpeed;
    public float clampMinX;    
    public float clampMaxX = 10.0f;

    Canvas joystickCanvas;

    public bool canMove;

    private Transform cameraTransform;

    private Vector3 cameraOffset;

    [SerializeField]
    private GameObject yItemObject;

    private int currentItemId = -1;

    void Awake()
    {
        // The Rigidbody found here replaces any value set in the inspector. The joystick canvas
        // (the first child Canvas) and the item object stay hidden until the game starts.
        rb = GetComponent<Rigidbody>();

        joystickCanvas = GetComponentInChildren<Canvas>();
        joystickCanvas.gameObject.SetActive(false);      
        
        yItemObject.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {
        // These subscriptions are undone in OnDestroy with the same handlers.
        TTEventDispatcher.Instance.addEventListener("PlayerTriggerBox", OnPlayerTriggerBox);
        TTEventDispatcher.Instance.addEventListener("PlayerTriggerItem", OnPlayerTriggerItem);
        GameManager.Instance.OnGameStart += HandleGameStart;
        GameManager.Instance.OnGameContinue += HandleGameContinue;

        // When isFirstPlay is false, the game is started at once instead of waiting for it to be
        // started elsewhere.
        if(!GameManager.Instance.isFirstPlay)
            GameManager.Instance.StartGame();
    }   
    
    private void OnDestroy()
    {
        TTEventDispatcher.Instance.removeEventListener("PlayerTriggerItem", OnPlayerTriggerItem);
        TTEventDispatcher.Instance.removeEventListener("PlayerTriggerBox", OnPlayerTriggerBox);
        GameManager.Instance.OnGameStart -= HandleGameStart;
        GameManager.Instance.OnGameContinue -= HandleGameContinue;
    }

    void HandleGameStart()
    {
        canMove = true;

        joystickCanvas.gameObject.SetActive(true);

        // The offset is captured once, at game start. Only its z part is used when the camera
        // follows.
        cameraOffset = cameraTransform.position - transform.position;
    }

    void HandleGameContinue()
    {
        // Continuing only re-enables movement. The joystick stays as it was and the camera offset
        // is not measured again.
        canMove = true;
    }

    void FixedUpdate()
    {
        if (canMove)
        {
            // Order matters: velocity is set first, then x is clamped, then the camera moves to
            // the clamped position.
            MovePlayer();
            ClampPlayerXPos();

            SyncCameraPosition();
        }
    }

    public void SetCameraTransform(Transform t)
    {
        cameraTransform = t;
    }

    void MovePlayer()
    {        
        float x = 0;
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);

            if (touch.phase == TouchPhase.Moved)
            {
                // Swipe movement is mirrored because the player runs along negative z, and scaled
                // by horizontalSpeed; a swipe that is not moving leaves x at zero.
                x = -touch.deltaPosition.x * horizontalSpeed;
            }
        }

        // Vertical velocity is set to zero on every step. With forwardMoveSpeed 8, the velocity is
        // (x, 0, -8).
        rb.velocity = new Vector3(x, 0, -1 * forwardMoveSpeed);
    }

    void ClampPlayerXPos()
    {
        // Clamps x using the transform's position. With clampMaxX 10, an x of 12.3 becomes 10,
        // while y and z are unchanged.
        rb.position = new Vector3(Mathf.Clamp(transform.position.x, clampMinX, clampMaxX), transform.position.y, transform.position.z);
    }

    void SyncCameraPosition()
    {
        // The camera keeps its own x and y and follows only the player's z, at the distance
        // measured at game start.
        cameraTransform.position = new Vector3(cameraTransform.position.x, cameraTransform.position.y, transform.position.z + cameraOffset.z);
    }

    void OnPlayerTriggerBox(TTEvent data)
    {
        // Only the first box hit while moving has an effect. Movement stays off until
        // HandleGameContinue or HandleGameStart turns it back on.
        if(canMove == false)
        {
            return;
        }
        canMove = false;
        rb.velocity = Vector3.zero;

        StartCoroutine(DisableItemStatus());
    }

    IEnumerator DisableItemStatus()
    {
        // The item effect stays visible for 1.5 s after the hit before it is undone.
        yield return new WaitForSeconds(1.5f);

        DisableItem();
    }

    void OnPlayerTriggerItem(TTEvent data)
    {
        // The event data must be a TTSimpleEventData, and its intVal is read as the item id.
        TTSimpleEventData d = (TTSimpleEventData)data.data;

        OnTriggerItem(d.intVal);
    }

    void OnTriggerItem(int itemId)
    {
        DisableItem();
        currentItemId = itemId;

        // Item 1 enlarges the player and item 3 shows the extra object; one item is active at a
        // time, so a new item first ends the active one, and DisableItem undoes it.
        if (itemId == 1)
        {
            transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        }
        else if (itemId == 3)
        {
            yItemObject.SetActive(true);
        }
    }

    void DisableItem()
    {
        // Only items 1 and 3 have an effect to undo. Any other id just resets currentItemId to -1
        // (no item).
        switch (currentItemId)
        {           
            case 1:
                transform.localScale = Vector3.one;
                break;
            case 3:
                yItemObject.SetActive(false);
                break;
        }

        currentItemId = -1;
    }
}

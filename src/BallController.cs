/*
 * Bounces a ball off grid tiles by reflecting its earlier velocity when it touches two or three
 * adjacent tiles at once. FixedUpdate keeps the velocity from the last physics step. The first
 * tile contact stores that velocity as oldVelocity. Each later contact with a tile adjacent to one
 * already listed grows the list and calls CheckVelocity. collisionCount tracks tiles still
 * touching, so the lists clear only once the ball has left every tile. Board and wall exits go to
 * GameMan, and velocity tracking and corrections stop while GameMan reports more than five balls.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;

public class BallController : MonoBehaviour
{
    private Rigidbody rb;
    /// <summary>
    /// Velocity from the most recent FixedUpdate, kept so a contact can use the velocity the ball
    /// had before the collision was resolved.
    /// </summary>
    private Vector3 lastVelocity;
    /// <summary>
    /// Snapshot of lastVelocity taken at the first tile contact; CheckVelocity reflects this, not
    /// the current rb.velocity.
    /// </summary>
    private Vector3 oldVelocity;
    /// <summary>
    /// Touched tiles in contact order; collisionGridList holds the matching GridComponent at the
    /// same index.
    /// </summary>
    private List<GameObject> collisionList = new List<GameObject>();
    private List<GridComponent> collisionGridList = new List<GridComponent>();

    /// <summary>
    /// Number of tile contacts entered but not yet exited.
    /// </summary>
    private int collisionCount;

    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        // With more than five balls lastVelocity stops updating.
        if (GameMan.Instance.GetBallCount() > 5) return;
        lastVelocity = rb.velocity;

    }

    private void OnCollisionExit(Collision other)
    {
        if (other.gameObject.CompareTag("Board"))
        {
            GameMan.Instance.OnBallMeetBoard(gameObject, other.gameObject);
        }
        else if (other.gameObject.CompareTag("Wall"))
        {
            GameMan.Instance.RandomBallVelocity(gameObject);
        }
        else if (other.gameObject.CompareTag("Grid"))
        {
            // Leaving one tile while others are still touched keeps the lists; they clear only
            // when the count reaches zero.
            collisionCount--;
            if (collisionCount > 0) return;
            collisionList.Clear();
            collisionGridList.Clear(); // 清理邻接关系链表
        }
    }

    private void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.CompareTag("Grid"))
        {
            var gridComponent = other.gameObject.GetComponent<GridComponent>();
            // A positive count means the ball already touches a tile, so this contact is a second
            // or later one.
            if (collisionCount > 0)
                if (IsNeighbour(gridComponent))
                {
                    collisionList.Add(other.gameObject);
                    collisionGridList.Add(gridComponent); // 添加邻接关系链表
                    collisionCount++;
                    // A fourth adjacent tile clears the lists but keeps the count, so no
                    // reflection happens until the ball leaves every tile.
                    if (collisionList.Count >= 4)
                    {
                        ResetCollisionList();
                        return;
                    }

                    CheckVelocity();
                    return;
                }
                else
                {
                    // Still a tile in contact, so OnCollisionExit's count stays right.
                    collisionCount++;
                    ResetCollisionList();
                    return;
                }

            collisionList.Add(other.gameObject);
            collisionGridList.Add(gridComponent); // 添加邻接关系链表
            collisionCount++;
            // Only the first contact stores the incoming velocity.
            oldVelocity = lastVelocity;
        }
    }

    void ResetCollisionList()
    {
        collisionList.Clear();
        collisionGridList.Clear();
    }
    bool IsNeighbour(GridComponent grid)
    {
        for (int i = 0; i < collisionGridList.Count; i++)
        {
            var neighbour = collisionGridList[i];
            if (neighbour != null && neighbour.gameObject != null)
            {
                // Adjacency is edge-sharing only: (2,3) and (2,4) match, but diagonal (2,3) and
                // (3,4) do not.
                if (grid.x == neighbour.x && Mathf.Abs(grid.y - neighbour.y) == 1)
                {
                    return true;
                }
                else if (grid.y == neighbour.y && Mathf.Abs(grid.x - neighbour.x) == 1)
                {
                    return true;
                }
            }
        }
        return false;
    }

    void CheckVelocity()
    {
        if (GameMan.Instance.GetBallCount() > 5) return;
        // Two tiles are treated as one box centred on their midpoint.
        if (collisionList.Count == 2)
        {
            if (collisionList[0] != null && collisionList[1] != null)
            {
                Vector3 intersection = Vector3.zero;
                float halfheight = 1;
                float halfWidth = 1;
                Vector3 pos1 = collisionList[0].transform.position;
                Vector3 pos2 = collisionList[1].transform.position;
                var boxCollider = collisionList[0].GetComponent<BoxCollider>();
                if (boxCollider != null)
                {
                    // Tiles with equal x lie along z, so the z offset is scaled by twice the tile
                    // depth. With size (1,1,1), tiles at z 0 and 1 and the ball at (0.6, 0.7), the
                    // scaled offset is (0.6, 0.1), giving normal (1,0,0).
                    if (Mathf.Abs(pos1.x - pos2.x) < 0.0001f)
                    {
                        intersection.x = pos1.x;
                        intersection.z = (pos1.z + pos2.z) / 2;
                        halfWidth = boxCollider.size.x;
                        halfheight = boxCollider.size.z * 2;
                    }
                    else if (Mathf.Abs(pos1.z - pos2.z) < 0.0001f)
                    {
                        intersection.x = (pos1.x + pos2.x) / 2;
                        intersection.z = pos1.z;
                        halfWidth = boxCollider.size.x * 2;
                        halfheight = boxCollider.size.z;
                    }
                    var ballToCenter = transform.position - intersection;
                    ballToCenter.x = ballToCenter.x / halfWidth;
                    ballToCenter.z = ballToCenter.z / halfheight;
                    ballToCenter.y = 0;
                    // Keeping only the larger component makes the normal axis-aligned, so the
                    // bounce flips just one velocity component.
                    if (Mathf.Abs(ballToCenter.x) > Mathf.Abs(ballToCenter.z))
                    {
                        ballToCenter.z = 0;
                    }
                    else
                    {
                        ballToCenter.x = 0;
                    }
                    Vector3 normal = ballToCenter.normalized;
                    rb.velocity = Vector3.Reflect(oldVelocity, normal);
                }
            }
        }
        else if (collisionList.Count == 3)
        {
            if (collisionList[0] != null && collisionList[1] != null && collisionList[2] != null)
            {
                // For three tiles, such as an L shape, the normal comes from the tile nearest
                // their average position.
                var centerObject = FindCenterObject();
                var ballToCenter = transform.position - centerObject.transform.position;
                ballToCenter.y = 0;
                if (Mathf.Abs(ballToCenter.x) > Mathf.Abs(ballToCenter.z))
                {
                    ballToCenter.z = 0;
                }
                else
                {
                    ballToCenter.x = 0;
                }
                Vector3 normal = ballToCenter.normalized;
                rb.velocity = Vector3.Reflect(oldVelocity, normal);
            }
        }
    }

    /// <summary>
    /// Returns the listed tile closest to the tiles' mean position; ties keep the earlier index.
    /// For tiles at (0,0), (1,0) and (0,1), the mean is (0.33,0.33), and (0,0) wins at about 0.47
    /// against 0.75.
    /// </summary>
    GameObject FindCenterObject()
    {
        Vector3 centerPosition = Vector3.zero;

        for (int i = 0; i < collisionList.Count; i++)
        {
            var collisionObject = collisionList[i];
            centerPosition += collisionObject.transform.position;
        }

        centerPosition /= collisionList.Count;

        // Any tile nearer than 10000 units replaces the starting index 0.
        float distance = 10000;
        int centerObjectIndex = 0;
        for (int j = 0; j < collisionList.Count; j++)
        {
            var collisionObject = collisionList[j];
            float length = (collisionObject.transform.position - centerPosition).magnitude;
            if (length < distance)
            {
                distance = length;
                centerObjectIndex = j;
            }
        }

        return collisionList[centerObjectIndex];
    }

    private void OnCollisionStay(Collision collision)
    {
    }
}

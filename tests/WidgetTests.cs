/*
 * Builds bare GameObjects in code and tests the ball's reflection off tile seams and walls, the
 * item label, the reward and notice dialogs, the follow camera and the spinning coin. Box makes an
 * object named and tagged as given, with a BoxCollider at (x, 0, z). Tiles turns cells into Grid
 * tiles that store their own coordinates. Fly launches a gravity-free 0.2 ball with a
 * BallController, runs the engine for one second and returns the final velocity. A cell's y is
 * laid out along world z.
 */
using UnityEngine;
using Xunit;

// Parts no scene places: the seam ball, the wall, the item label, the dialogs, the camera, the coin.
public class WidgetTests : GameTest
{
    static GameObject Box(string tag, float x, float z)
    {
        var go = new GameObject(tag) { tag = tag };
        go.transform.position = new Vector3(x, 0, z);
        go.AddComponent<BoxCollider>();
        return go;
    }

    static void Tiles(params (int x, int y)[] cells)
    {
        foreach (var c in cells)
        {
            // Each tile sits at (x, 0, y) and keeps the cell as its grid coordinates.
            var grid = Box("Grid", c.x, c.y).AddComponent<GridComponent>();
            (grid.x, grid.y) = c;
        }
    }

    // A ball of 0.2 flying through the tiles for a second.
    static Vector3 Fly(float x, float z, Vector3 velocity)
    {
        var go = Box("ball", x, z);
        go.GetComponent<BoxCollider>().size = Vector3.one * 0.2f;
        var rb = go.AddComponent<Rigidbody>();
        (rb.useGravity, rb.velocity) = (false, velocity);
        go.AddComponent<BallController>();
        go.AddComponent<GridComponent>();
        // The velocity is read after the full second, so it is what is left after every bounce.
        EngineLoop.Run(1);
        return rb.velocity;
    }

    [Fact]
    public void ABallStrikingTheSeamOfTwoTilesLeavesReflectedOnThatFace()
    {
        Tiles((0, 0), (1, 0));
        // In by the -z face of the left tile, the right one touched at (0.42, -0.34): normal -z.
        AssertAt(new Vector3(1, 0, -3), Fly(0.2f, -1, new Vector3(1, 0, 3)));
    }

    [Fact]
    public void InAnLTheCornerTileReflectsAndAFourthTileChangesNothing()
    {
        // Touched (0,1), then the corner and (1,0) at (0.51, 0.58): off the corner's +z face.
        // On its way out the ball meets (0,2) while still in (0,1): four tiles, no correction.
        Tiles((0, 0), (1, 0), (0, 1), (0, 2));
        // Velocity (-1,0,-3) leaves as (-1,0,3): only the z part flips.
        AssertAt(new Vector3(-1, 0, 3), Fly(0.75f, 1.3f, new Vector3(-1, 0, -3)));
    }

    [Fact]
    public void ATileOffTheSeamResetsIt()
    {
        // (1,1), diagonal to (0,0), and (1,0) are touched in one step, (1,1) first: (1,0) finds no seam.
        Tiles((0, 0), (1, 1), (1, 0));
        // The ball leaves with its starting velocity (3,0,1), so no reflection is kept.
        AssertAt(new Vector3(3, 0, 1), Fly(-0.8f, 0.1f, new Vector3(3, 0, 1)));
    }

    [Fact]
    public void ABallLeavingAWallTakesANewDirectionAtTheSameSpeed()
    {
        // A wall one unit ahead in x; the ball must leave at speed 2, flat in y, and more than 0.1
        // away from its incoming velocity.
        Box("Wall", 1, 0);
        var v = Fly(0, 0, new Vector3(2, 0, 0));
        Assert.Equal(2, v.magnitude, 3);
        Assert.Equal(0, v.y);
        Assert.True(Vector3.Distance(v, new Vector3(2, 0, 0)) > 0.1f, $"{v}");
    }

    [Fact]
    public void AnItemLabelShowsTheCountElseThePriceAndFollowsUpdateItem()
    {
        PlayerMan.Instance.InitData();
        var item = new GameObject("item").AddComponent<ItemComponent>();
        (item.lblItem, item.lblCostDiamond) = (new GameObject("n").AddComponent<UnityEngine.UI.Text>(), new GameObject("p").AddComponent<UnityEngine.UI.Text>());
        item.diamondObject = new GameObject("diamond");
        // After one step, with none of the item held, the count is hidden and the diamond price 20
        // shows; adding 3 of ItemType.DIAMOND reverses that and shows x3.
        EngineLoop.Step();
        Assert.Equal((false, true, "20"), (item.lblItem.gameObject.activeSelf, item.diamondObject.activeSelf, item.lblCostDiamond.text));
        PlayerMan.Instance.AddItem(ItemType.DIAMOND, 3);
        Assert.Equal((true, false, "x3"), (item.lblItem.gameObject.activeSelf, item.diamondObject.activeSelf, item.lblItem.text));
    }

    [Fact]
    public void TheRewardAndNoticeDialogsShowTheirTextsAndRunTheirActions()
    {
        var log = "";
        var gold = new Material("gold");
        // The callback records whether a dialog is still open when it runs, and the reward logs
        // closed.
        GetItem3DComponent.CreateAndPop(gold, 5, () => log += DialogManager.Instance.HasDialog() ? "open " : "closed ");
        var reward = Find<GetItem3DComponent>();
        Assert.Equal(("+5", gold), (reward.itemCount.text, reward.itemImage.GetComponent<Renderer>().material));
        reward.OkClicked();
        // The same yes/no notice is popped three times, to run confirm, cancel and close in turn.
        System.Action pop = () => NoticeComponent.CreateAndPopYesNo("info", "yes", "no", () => log += "ok ", () => log += "no ");
        pop();
        var notice = Find<NoticeComponent>();
        Assert.Equal((true, false), (notice.ndYesNoParent.activeSelf, notice.ndYesParent.activeSelf));
        Assert.Equal(("info", "yes", "no"), (notice.lbInfo.text, notice.lbYes.text, notice.lbNo.text));
        notice.ConfirmClicked();
        pop();
        Find<NoticeComponent>().CancelClicked();
        pop();
        Find<NoticeComponent>().CloseClicked();
        EngineLoop.Step();
        // The log must read closed from the reward, then no, ok and ok from the three notices in
        // turn, and after a step no notice remains.
        Assert.Equal("closed no ok ok ", log);
        Assert.Null(Find<NoticeComponent>());
    }

    [Fact]
    public void TheCameraKeepsItsOffsetUntilStoppedAndACoinTurnsFortyDegreesASecond()
    {
        var target = new GameObject("target").transform;
        var camera = new GameObject("camera").AddComponent<CameraFlow>();
        (camera.target, camera.transform.position) = (target, new Vector3(0, 5, -5));
        // Start takes the offset (0,5,-5) from the target at the origin, so moving the target to
        // (2,0,3) puts the camera at (2,5,-2) after one step.
        camera.StartFlow();
        target.position = new Vector3(2, 0, 3);
        EngineLoop.Step();
        AssertAt(new Vector3(2, 5, -2), camera.transform.position);
        // After StopFlow the camera stays where it is when the target goes back to zero, while in
        // the same second the coin turns 40 degrees about z.
        camera.StopFlow();
        target.position = Vector3.zero;
        var coin = new GameObject("coin").AddComponent<GoldRotate>();
        EngineLoop.Run(1);
        AssertAt(new Vector3(2, 5, -2), camera.transform.position);
        AssertAt(Quaternion.AngleAxis(40, Vector3.forward) * Vector3.right, coin.transform.rotation * Vector3.right);
    }
}

using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in keeps the scene in static lists, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds levels in code as a scene would hold them, and runs frames.</summary>
static class Level
{
    /// <summary>
    /// Makes one collider box, turned by angle degrees about z. A trigger box is put on the layer
    /// named Triggers, and Physics.Colliders filters by layer, so a layer mask decides whether rays
    /// see it.
    /// </summary>
    public static GameObject Box(Vector3 center, Vector3 size, string tag = "Untagged", bool trigger = false, float angle = 0)
    {
        GameObject go = new GameObject("Box");
        go.transform.position = center;
        go.transform.rotation = Quaternion.Euler(0, 0, angle);
        go.tag = tag;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        if (trigger)
            go.layer = LayerMask.NameToLayer("Triggers");
        return go;
    }

    /// <summary>
    /// The manager objects are created before the player, and the spawn point is a bare object at
    /// spawn. The player's sprite is a separate object whose transform serves as the player's
    /// representation.
    /// </summary>
    public static Player Player(Vector3 spawn)
    {
        new GameObject("GameStateManager").AddComponent<GameStateManager>();
        new GameObject("InputManager").AddComponent<InputManager>();
        GameObject spawnPoint = new GameObject("Spawn");
        spawnPoint.transform.position = spawn;
        Player player = new GameObject("Player").AddComponent<Player>();
        CharacterController controller = player.GetComponent<CharacterController>();
        // The stub's controller box is centred at position + center, so lifting it by half the
        // height puts its bottom at transform.position. With height 2 the box spans y 0 to 2, so
        // on ground whose top is at y 0 the position's y reads 0.
        controller.center = new Vector3(0, controller.height / 2, 0);
        player.copiedSkinWidth = controller.skinWidth;
        player.sprite = new GameObject("Sprite").AddComponent<tk2dSprite>();
        player.playerRepresentationTransform = player.sprite.transform;
        player.spawnPoint = spawnPoint.transform;
        return player;
    }

    /// <summary>Runs frames; returns the player's move in the last one.</summary>
    public static Vector3 Run(Player player, int frames)
    {
        // before is taken again ahead of every frame, so the result is only the last frame's move.
        // For example, a steady run gives baseRunSpeed × Frame in x. With frames 0 it gives zero.
        Vector3 before = player.transform.position;
        for (int i = 0; i < frames; i++)
        {
            before = player.transform.position;
            EngineLoop.RunFrame();
        }
        return player.transform.position - before;
    }

    public static Vector3 RunUntil(Player player, Func<Vector3, bool> condition)
    {
        // The condition is checked before each frame and runs for at most 1000 frames, then
        // asserted. The one extra frame after that gives the move returned.
        for (int i = 0; i < 1000 && !condition(player.transform.position); i++)
            EngineLoop.RunFrame();
        Assert.True(condition(player.transform.position));
        return Run(player, 1);
    }

    public static CameraController Camera(Transform target)
    {
        GameObject go = new GameObject("Camera Controller");
        // The object stays inactive while its fields are filled, so the controller is only
        // switched on with cameras, speeds and target in place.
        go.active = false;
        CameraController controller = go.AddComponent<CameraController>();
        controller.mainCamera = new GameObject("Main").AddComponent<Camera>();
        controller.mainCamera.transform.position = new Vector3(0, 0, -10);
        // The main camera sees layer 0 and the layer camera sees layer 1, and that layer moves at
        // speed 0.5. The camera test expects it at half the target's position.
        controller.mainCamera.cullingMask = 1 << 0;
        Camera layerCamera = new GameObject("Layer").AddComponent<Camera>();
        layerCamera.cullingMask = 1 << 1;
        controller.layerCameras = new[] { layerCamera };
        controller.layerSpeeds = new[] { 0.5f };
        controller.target = target;
        go.active = true;
        return controller;
    }
}

public class GameTests
{
    /// <summary>
    /// One frame of time, so a speed times Frame is the expected move in one frame.
    /// </summary>
    const float Frame = 1f / 60;

    public GameTests()
    {
        EngineLoop.Clear();
        Time.deltaTime = Frame;
        // With a dpi of 0, Util.GetDPI falls back to 163, as the dpi test checks. This also sizes
        // the touch buttons in the other tests.
        Screen.dpi = 0;
    }

    [Fact]
    public void PlayerRunsTurnsOnToggleAndOnGoalTriggers()
    {
        // The ground is 100 wide with its top at y 0.
        GameObject ground = Level.Box(new Vector3(0, -0.5f, 0), new Vector3(100, 1, 1));
        Player player = Level.Player(Vector3.zero);
        Assert.Equal(player.baseRunSpeed * Frame, Level.Run(player, 10).x, 4);

        Input.SetButton("ToggleDirection", true);
        Assert.True(Level.Run(player, 5).x < 0);
        Input.SetButton("ToggleDirection", false);
        Level.Run(player, 1);
        // The test expects a touch at (10, 10) to act as the toggle and turn the player back to
        // the right.
        Input.touches = new[] { new Touch { position = new Vector2(10, 10) } };
        Assert.True(Level.Run(player, 5).x > 0);
        Input.touches = new Touch[0];

        // While the ground underfoot is tagged GoalToLeft, the player is expected to head left.
        ground.tag = "GoalToLeft";
        Assert.True(Level.Run(player, 2).x < 0);
        ground.tag = "Untagged";

        // The two thin trigger walls stand at x 5 and x -5. After passing the first the player is
        // expected to turn left, and after passing the second to turn right.
        Level.Box(new Vector3(5, 1, 0), new Vector3(0.2f, 2, 1), "HFG", true);
        Level.Box(new Vector3(-5, 1, 0), new Vector3(0.2f, 2, 1), "HTG", true);
        Level.RunUntil(player, p => p.x > 4);
        Assert.True(Level.Run(player, 20).x < 0);
        Level.RunUntil(player, p => p.x < -4);
        Assert.True(Level.Run(player, 20).x > 0);
    }

    [Fact]
    public void JumpRisesAndHoldingJumpFloats()
    {
        Level.Box(new Vector3(0, -0.5f, 0), new Vector3(100, 1, 1));
        Player player = Level.Player(Vector3.zero);
        Level.Run(player, 5);
        Assert.Equal(0, player.transform.position.y, 2);
        // A touch outside the touch buttons is a Jump press.
        Input.touches = new[] { new Touch { position = new Vector2(900, 500) } };
        Assert.True(Level.Run(player, 1).y > 0);
        Input.touches = new Touch[0];
        Level.Run(player, 30);
        Assert.True(player.transform.position.y > 2);

        EngineLoop.Clear();
        player = Level.Player(new Vector3(0, 200, 0));
        // Without ground the player falls, so the last frame's y move is negative. Therefore
        // terminalVelocity must be negative for this equality to hold once the fall has reached
        // its limit within 120 frames.
        Assert.Equal(player.terminalVelocity * Frame, Level.Run(player, 120).y, 3);
        EngineLoop.Clear();
        player = Level.Player(new Vector3(0, 200, 0));
        Input.SetButton("Jump", true);
        float floating = Level.Run(player, 120).y / Frame;
        // Holding Jump through the fall is expected to cap the speed at terminalVelocityFloating,
        // allowing up to 1 unit per second of slack.
        Assert.InRange(floating, player.terminalVelocityFloating - 1, player.terminalVelocityFloating);
    }

    [Fact]
    public void HeldJumpRollsAndUnrollsOnlyWithRoomOverhead()
    {
        Level.Box(new Vector3(0, -0.5f, 0), new Vector3(100, 1, 1));
        // The ceiling spans x 12 to 18 and y 1.5 to 2.5. Its underside at 1.5 is lower than the
        // 2-tall standing box, but higher than the rolled box.
        Level.Box(new Vector3(15, 2, 0), new Vector3(6, 1, 1));
        Player player = Level.Player(Vector3.zero);
        CharacterController controller = player.GetComponent<CharacterController>();
        Input.SetButton("Jump", true);
        // Jump is held for two frames past buttonTimeToRoll, which should leave the player rolled.
        Level.Run(player, (int)(player.buttonTimeToRoll / Frame) + 2);
        Assert.Equal(0.5f, player.sprite.scale.y);
        // The rolled height equals the radius, 0.5. The stub's box is still max(0.5, 2 × 0.5) = 1
        // tall, which fits under the ceiling at 1.5.
        Assert.Equal(controller.radius, controller.height);

        Level.RunUntil(player, p => p.x > 14);
        Input.SetButton("Jump", false);
        // Jump is released under the ceiling, and the player is expected to stay rolled while
        // there is no room overhead.
        Level.Run(player, 10);
        Assert.Equal(0.5f, player.sprite.scale.y);
        // The ceiling ends at x 18 and the box is 0.5 wide to each side, so at x > 19 the player
        // is clear of it and should stand up again.
        Level.RunUntil(player, p => p.x > 19);
        Assert.Equal(1, player.sprite.scale.y);
        Assert.Equal(2, controller.height);
    }

    [Fact]
    public void PlayerSlidesDownAWallAndJumpsAwayFromIt()
    {
        // The wall spans x 0.5 to 1.5, so the player's box, 0.5 each side of x 0, rests against
        // its left face.
        Level.Box(new Vector3(1, 0, 0), new Vector3(1, 100, 1));
        Player player = Level.Player(new Vector3(0, 20, 0));
        Vector3 sliding = Level.Run(player, 90);
        // The last frame's fall along the wall should equal terminalVelocityOnWall × Frame, so
        // that value is negative.
        Assert.Equal(player.terminalVelocityOnWall * Frame, sliding.y, 3);
        Assert.Equal(0, player.transform.position.x, 2);

        Input.SetButton("Jump", true);
        Vector3 jump = Level.Run(player, 2);
        Assert.True(jump.x < 0 && jump.y > 0);
    }

    [Fact]
    public void PlayerSlidesDownASteepSlopeFasterRollingAndJumpsOffIt()
    {
        // The 60-degree turn tilts the upper face so that its normal is about (-0.87, 0.5). The
        // player starts above that face on its left and slides down and to the left.
        Level.Box(Vector3.zero, new Vector3(60, 1, 1), angle: 60);
        Player player = Level.Player(new Vector3(-1, 1, 0));
        Vector3 slide = Level.Run(player, 90);
        Assert.True(slide.x < 0 && slide.y < 0);
        // The slide is held at terminalVelocityOnWall; the frame's gravity adds a little along the slope.
        float standing = slide.magnitude / Frame;
        // slide.magnitude is positive, so this range holds only with a negative
        // terminalVelocityOnWall.
        Assert.InRange(standing, -player.terminalVelocityOnWall, -player.terminalVelocityOnWall + 0.2f);

        Input.SetButton("Jump", true);
        Vector3 jump = Level.Run(player, 3);
        Assert.True(jump.x < 0 && jump.y > 0);

        EngineLoop.Clear();
        Level.Box(Vector3.zero, new Vector3(60, 1, 1), angle: 60);
        player = Level.Player(new Vector3(-1, 1, 0));
        Input.SetButton("Jump", true);
        slide = Level.Run(player, 150);
        Assert.Equal(0.5f, player.sprite.scale.y);
        // Rolling from the start is expected to slide at least twice as fast as standing, and no
        // faster than -terminalVelocity with 0.2 of slack.
        Assert.InRange(slide.magnitude / Frame, 2 * standing, -player.terminalVelocity + 0.2f);
    }

    [Fact]
    public void LevelStartsAtTheSpawnPointAndAFallzoneRestartsIt()
    {
        // The ground spans x -5 to 5 and the fallzone trigger spans x 0 to 20 at y -11 to -9, so
        // running off the right edge drops the player into it.
        Level.Box(new Vector3(0, -0.5f, 0), new Vector3(10, 1, 1));
        Level.Box(new Vector3(10, -10, 0), new Vector3(20, 2, 1), "Fallzone", true);
        Player player = Level.Player(new Vector3(-4, 0, 0));
        // The player is moved far off before the first frame. The test expects the level start to
        // put it back at the spawn, with one frame's run added.
        player.transform.position = new Vector3(30, 30, 0);
        Level.Run(player, 1);
        Assert.InRange(player.transform.position.x, -4, -3.8f);

        Level.RunUntil(player, p => p.x > 5);
        // A return to x < 0 can only come from the restart, which again puts the player at the
        // spawn on the ground at y 0.
        Level.RunUntil(player, p => p.x < 0);
        Assert.InRange(player.transform.position.x, -4, -3.8f);
        Assert.Equal(0, player.transform.position.y, 2);
    }

    /// <summary>
    /// Counts each call it gets after the camera update.
    /// </summary>
    class Counter : MonoBehaviour, CameraController.IPostCameraUpdateActor
    {
        public int calls;
        public void PostCameraUpdateUpdate() { calls++; }
    }

    [Fact]
    public void CameraFollowsWithParallaxLayersAndCallsActors()
    {
        GameObject target = new GameObject("Target");
        CameraController cameras = Level.Camera(target.transform);
        Counter counter = new GameObject("Actor").AddComponent<Counter>();
        cameras.RegisterPostCameraUpdateActor(counter);
        target.transform.position = new Vector3(8, 2, 0);
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
        // The main camera takes the target's x and y and keeps its z of -10. The half-speed layer
        // camera ends at half the target's position.
        Assert.Equal("(8.00, 2.00, -10.00)", cameras.mainCamera.transform.position.ToString());
        Assert.Equal("(4.00, 1.00, 0.00)", cameras.layerCameras[0].transform.position.ToString());
        // The actor is called once in each of the two frames, and is not called after it is
        // unregistered.
        Assert.Equal(2, counter.calls);
        cameras.UnregisterPostCameraUpdateActor(counter);
        EngineLoop.RunFrame();
        Assert.Equal(2, counter.calls);
    }

    [Fact]
    public void BinaryZoneHidesAndShowsItsMembersByLayerSpeed()
    {
        GameObject target = new GameObject("Target");
        Level.Camera(target.transform);
        GameObject rock = Level.Box(new Vector3(30, 0, 0), Vector3.one);
        Renderer rockRenderer = rock.AddComponent<MeshRenderer>();
        GameObject bush = new GameObject("Bush");
        bush.transform.position = new Vector3(31, 0, 0);
        GameObject zone = new GameObject("Zone");
        zone.transform.position = new Vector3(30, 0, 0);
        // The zone is at x 30 and the camera starts at the origin. The rock, which has a renderer,
        // is expected to stay active with its renderer off, while the bare bush object is expected
        // to be deactivated.
        zone.AddComponent<BinaryZone>().zoneObjects = new[] { rock, bush };
        EngineLoop.RunFrame();
        Assert.False(rockRenderer.enabled);
        Assert.True(rock.active);
        Assert.False(bush.active);
        target.transform.position = new Vector3(25, 0, 0);
        EngineLoop.RunFrame();
        Assert.True(rockRenderer.enabled && bush.active);

        // On the half-speed layer the camera counts as half as far along.
        GameObject far = new GameObject("Far");
        far.transform.position = new Vector3(60, 0, 0);
        far.AddComponent<BinaryZone>().zoneObjects = new[] { far };
        far.GetComponent<BinaryZone>().memberLayerOverride = "TransparentFX";
        // The layer camera moves at speed 0.5. With the target at 60 it stands near 30, far from
        // the zone at 60, and with the target at 120 it stands near 60.
        far.layer = 1;
        target.transform.position = new Vector3(60, 0, 0);
        EngineLoop.RunFrame();
        Assert.False(far.active);
        // The zone's own object is its only member, so it is switched back on by hand before the
        // next check.
        far.active = true;
        target.transform.position = new Vector3(120, 0, 0);
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
        Assert.True(far.active);
    }

    [Fact]
    public void BinaryZoneCountsShadowLinesAndLogsForeignLayers()
    {
        GameObject target = new GameObject("Target");
        Level.Camera(target.transform);
        GameObject member = new GameObject("Member");
        member.transform.position = new Vector3(50, 0, 0);
        member.layer = LayerMask.NameToLayer("Water");
        // The member sits at x 50 but its shadow line's bounds reach from x 10 to 50. The test
        // expects it to stay active for a camera at x 5.
        member.AddComponent<o2dShadowLine>().bounds = new Bounds(new Vector3(30, 0, 0), new Vector3(40, 1, 0));
        GameObject zone = new GameObject("Zone");
        zone.transform.position = new Vector3(50, 0, 0);
        zone.AddComponent<BinaryZone>().zoneObjects = new[] { member };
        StringWriter console = new StringWriter();
        // Console output is captured to check the logged error. The finally block restores a fresh
        // auto-flushing standard output even if the frame throws.
        Console.SetOut(console);
        try
        {
            target.transform.position = new Vector3(5, 0, 0);
            EngineLoop.RunFrame();
        }
        finally
        {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        }
        Assert.Contains("Error: A GameObject in BinaryZone Zone is in layer Water", console.ToString());
        Assert.True(member.active);
    }

    [Fact]
    public void BackgroundColourChangesWhileItsBoundsAreInView()
    {
        GameObject target = new GameObject("Target");
        CameraController cameras = Level.Camera(target.transform);
        GameObject sky = new GameObject("Sky");
        sky.transform.position = new Vector3(30, 0, 0);
        BackgroundColorChanger changer = sky.AddComponent<BackgroundColorChanger>();
        changer.color = Color.red;
        // The bounds are centred at the origin, yet the colour is expected to change only with the
        // camera at x 20 and not at 0. This shows they are placed relative to the sky object at x
        // 30.
        changer.bounds = new Bounds(Vector3.zero, new Vector3(4, 4, 1));
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
        Assert.NotEqual(Color.red, cameras.mainCamera.backgroundColor);
        target.transform.position = new Vector3(20, 0, 0);
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
        Assert.Equal(Color.red, cameras.mainCamera.backgroundColor);
    }

    static string Lines()
    {
        // Vector3.ToString prints two decimals, as in "(0.00, 0.00, 0.00)". The record is cleared
        // so that each check sees only the shapes drawn since the last one.
        string drawn = string.Join(" ", Gizmos.drawn.Where(s => s.Kind == "Line").Select(s => s.From + "-" + s.To));
        Gizmos.drawn.Clear();
        return drawn;
    }

    [Fact]
    public void GizmosOutlineCollidersBoundsAndThePlayer()
    {
        GameObject box = new GameObject("Box");
        box.transform.position = new Vector3(1, 2, 0);
        box.AddComponent<ShowColliderGizmo>();
        box.GetComponent<BoxCollider>().size = new Vector3(2, 4, 1);
        box.SendMessage("OnDrawGizmos");
        // A 2 × 4 box centred at (1, 2) has its corners from (0, 0) to (2, 4). The outline is
        // expected as four lines going round from the lower-left corner.
        string rectangle = "(0.00, 0.00, 0.00)-(2.00, 0.00, 0.00) (2.00, 0.00, 0.00)-(2.00, 4.00, 0.00) (2.00, 4.00, 0.00)-(0.00, 4.00, 0.00) (0.00, 4.00, 0.00)-(0.00, 0.00, 0.00)";
        Assert.Equal(rectangle, Lines());
        Util.DrawGizmoRectangle(new Vector3(1, 2, 0), 2, 4, Color.black);
        Assert.Equal(rectangle, Lines());

        BackgroundColorChanger changer = box.AddComponent<BackgroundColorChanger>();
        changer.bounds = new Bounds(new Vector3(1, 2, 0), new Vector3(2, 4, 0));
        box.SendMessage("OnDrawGizmos");
        // SendMessage reaches both the collider gizmo and the changer, so the rectangle is only
        // required to be among the lines.
        Assert.Contains(rectangle, Lines());

        GameObject zone = new GameObject("Zone");
        zone.transform.position = new Vector3(1, 2, 0);
        zone.AddComponent<BinaryZone>().showBounds = true;
        zone.SendMessage("OnDrawGizmos");
        Assert.Equal(4, Gizmos.drawn.Count(s => s.Color.Equals(Color.red)));
        Gizmos.drawn.Clear();

        Player player = new GameObject("Player").AddComponent<Player>();
        player.gameObject.SendMessage("OnDrawGizmos");
        Assert.Equal(2, Gizmos.drawn.Count(s => s.Kind == "WireSphere"));
        // A bare player with no controller setup is expected to draw two wire spheres and a line
        // from the origin to (0.5, 0, 0).
        Assert.Contains("(0.00, 0.00, 0.00)-(0.50, 0.00, 0.00)", Lines());
    }

    [Fact]
    public void DpiFallsBackWhenTheDeviceReportsNoneAndSizesTouchButtons()
    {
        Assert.Equal(163, Util.GetDPI());
        Screen.dpi = 100;
        Assert.Equal(100, Util.GetDPI());
        InputManager input = new GameObject("Input").AddComponent<InputManager>();
        // With a dpi of 100, a touch at (70, 70) is expected to press the first touch button and
        // not Jump. A touch at (80, 10) is expected to count as Jump.
        Input.touches = new[] { new Touch { position = new Vector2(70, 70) } };
        EngineLoop.RunFrame();
        Assert.True(input.buttonPressed[0] && !input.jumpPressed);
        Input.touches = new[] { new Touch { position = new Vector2(80, 10) } };
        EngineLoop.RunFrame();
        Assert.True(!input.buttonPressed[0] && input.jumpPressed);
    }
}

// The start: does Unity's part. It builds a small level in code, as a scene would hold it, runs
// about five seconds of frames with Jump held for a while, then dresses a polygon with sprites.
using System;
using UnityEngine;

static class Program
{
    static GameObject Box(string name, Vector3 center, Vector3 size, string tag = "Untagged", bool trigger = false)
    {
        GameObject go = new GameObject(name);
        go.transform.position = center;
        go.tag = tag;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        if (trigger)
            go.layer = LayerMask.NameToLayer("Triggers");
        return go;
    }

    static void Main()
    {
        // Ground with a gap from x = 20 to 24, a fall zone under the gap, a wall at the far end.
        Box("Ground", new Vector3(7.5f, -0.5f, 0), new Vector3(25, 1, 1));
        Box("Ground2", new Vector3(37, -0.5f, 0), new Vector3(26, 1, 1));
        Box("Wall", new Vector3(50.5f, 5, 0), new Vector3(1, 10, 1));
        Box("Fallzone", new Vector3(22, -6, 0), new Vector3(12, 2, 1), "Fallzone", true);
        Box("HeadedToGoal", new Vector3(10, 1, 0), new Vector3(1, 2, 1), "HTG", true);
        GameObject spawnPoint = new GameObject("SpawnPoint");

        new GameObject("GameStateManager").AddComponent<GameStateManager>();
        new GameObject("InputManager").AddComponent<InputManager>();

        GameObject representation = new GameObject("PlayerSprite");
        tk2dSprite sprite = representation.AddComponent<tk2dSprite>();
        GameObject playerObject = new GameObject("Player");
        playerObject.transform.position = new Vector3(-3, 4, 0);
        Player player = playerObject.AddComponent<Player>();
        CharacterController controller = playerObject.GetComponent<CharacterController>();
        // The transform's origin is the player's feet.
        controller.center = new Vector3(0, controller.height / 2, 0);
        player.copiedSkinWidth = controller.skinWidth;
        player.sprite = sprite;
        player.playerRepresentationTransform = representation.transform;
        player.spawnPoint = spawnPoint.transform;

        // The controller wakes once its object is active, with its fields set as a scene would.
        GameObject cameraObject = new GameObject("Camera Controller");
        cameraObject.active = false;
        CameraController cameraController = cameraObject.AddComponent<CameraController>();
        GameObject mainCameraObject = new GameObject("Main Camera");
        mainCameraObject.transform.position = new Vector3(0, 0, -10);
        cameraController.mainCamera = mainCameraObject.AddComponent<Camera>();
        cameraController.mainCamera.cullingMask = 1 << 0;
        GameObject layerCameraObject = new GameObject("Background Camera");
        layerCameraObject.transform.position = new Vector3(0, 0, -20);
        Camera layerCamera = layerCameraObject.AddComponent<Camera>();
        layerCamera.cullingMask = 1 << 1;
        cameraController.layerCameras = new[] { layerCamera };
        cameraController.layerSpeeds = new[] { 0.5f };
        cameraController.target = playerObject.transform;
        cameraObject.active = true;

        // A zone far along the level: a rock with a collider and renderer, and a bush without collider.
        GameObject rock = Box("Rock", new Vector3(31, 1, 0), new Vector3(2, 2, 1));
        rock.AddComponent<MeshRenderer>();
        GameObject bush = new GameObject("Bush");
        bush.transform.position = new Vector3(33, 0.5f, 0);
        GameObject zoneObject = new GameObject("Zone");
        zoneObject.transform.position = new Vector3(32, 0, 0);
        zoneObject.AddComponent<BinaryZone>().zoneObjects = new[] { rock, bush };

        GameObject colorZone = new GameObject("Sky");
        colorZone.transform.position = new Vector3(16, 0, 0);
        BackgroundColorChanger changer = colorZone.AddComponent<BackgroundColorChanger>();
        changer.color = new Color(1, 0.5f, 0);
        changer.bounds = new Bounds(Vector3.zero, new Vector3(4, 4, 1));

        Time.deltaTime = 1f / 60;
        for (int frame = 0; frame <= 300; frame++)
        {
            // Jump is held from 1.0 s to 3.0 s.
            Input.SetButton("Jump", frame >= 60 && frame < 180);
            EngineLoop.RunFrame();
            if (frame % 10 == 0)
            {
                Console.WriteLine("t {0:F2}s jump {1} player {2} sprite height {3:F2} camera {4} background camera {5} background {6} rock {7} bush {8}",
                    frame * Time.deltaTime, Input.GetButton("Jump") ? "held" : "-", playerObject.transform.position, sprite.scale.y,
                    mainCameraObject.transform.position, layerCameraObject.transform.position,
                    cameraController.mainCamera.backgroundColor, rock.GetComponent<Renderer>().enabled ? "shown" : "hidden", bush.active ? "shown" : "hidden");
            }
        }

        // A 4 x 4 square dressed with sprites of a collection that has one sprite a name.
        GameObject collectionObject = new GameObject("Collection");
        tk2dSpriteCollectionData collection = collectionObject.AddComponent<tk2dSpriteCollectionData>();
        string[] suffixes = { "t", "b", "l", "r", "tlcc", "trcc", "tlcv", "trcv", "blcc", "brcc", "blcv", "brcv" };
        collection.spriteDefinitions = new tk2dSpriteDefinition[suffixes.Length];
        Material material = new Material();
        for (int i = 0; i < suffixes.Length; i++)
        {
            collection.spriteDefinitions[i] = new tk2dSpriteDefinition
            {
                name = "grass" + suffixes[i],
                uvs = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) },
                materialInst = material,
            };
        }
        GameObject polygonObject = new GameObject("Polygon");
        o2dDeformablePolygon polygon = polygonObject.AddComponent<o2dDeformablePolygon>();
        polygon.Vertices = new[] { new Vector3(0, 0, 0), new Vector3(0, 4, 0), new Vector3(4, 4, 0), new Vector3(4, 0, 0) };
        polygon.Colors = new[] { Color.white, Color.white, Color.white, Color.white };
        o2dSpriteEdgeGenerator generator = polygonObject.AddComponent<o2dSpriteEdgeGenerator>();
        generator.inputPolygon = polygon;
        generator.spriteSource = collection;
        generator.spritesBaseName = "grass";
        generator.GenerateSpriteEdges();
        foreach (o2dtkDeformableSprite made in GameObject.Find("DeformableSprites").GetComponentsInChildren<o2dtkDeformableSprite>())
        {
            Console.WriteLine("sprite {0}: {1} positions", made.name, made.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        }
    }
}

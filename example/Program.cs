// The start: builds the scenes, as the engine would load them, and plays them from typed lines.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Main turns standard input into frames of the stub engine and prints one status line after each
/// input line. BuildScene is what the stub SceneManager calls to fill each scene.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // The first argument seeds the level's random layout, so the same seed and the same input
        // replay the same run. Without an argument the seed is 1, and a non-numeric argument makes
        // int.Parse throw.
        Random.InitState(args.Length > 0 ? int.Parse(args[0]) : 1);
        // This must be set before the first LoadScene, because LoadScene calls the builder
        // straight away.
        SceneManager.SceneBuilder = BuildScene;
        SceneManager.LoadScene("Menu");
        string line;
        // Reading stops at the end of input, or once something has called Application.Quit. The
        // loop below also checks for a quit between frames.
        while (!Application.QuitRequested && (line = System.Console.ReadLine()) != null)
        {
            var words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            // A line is a frame count, then held key names and x,y mouse positions. For example,
            // "30 D Space 960,540" runs 30 frames holding D and Space. An empty line counts as 0
            // frames and only prints the status. Any other first word is looked up as a
            // ManagerBehaviour method, and an unknown name does nothing.
            if (!int.TryParse(words.FirstOrDefault() ?? "0", out var frames))
            {
                // A button: LoadMainLevel, LoadMenu or ExitGame.
                typeof(ManagerBehaviour).GetMethod(words[0])?.Invoke(Object.FindObjectOfType<ManagerBehaviour>(), null);
            }
            else
            {
                // Each counted line replaces the held keys, so a bare number releases them all. A
                // key name outside KeyCode, or in the wrong case, makes Enum.Parse throw.
                Input.HeldKeys = words.Skip(1).Where(word => !word.Contains(',')).Select(System.Enum.Parse<KeyCode>).ToHashSet();
                // The mouse keeps its last position when a line gives none, and when a line has
                // several x,y words the last one wins.
                foreach (var xy in words.Skip(1).Where(word => word.Contains(',')).Select(word => word.Split(',').Select(float.Parse).ToArray()))
                {
                    Input.mousePosition = new Vector3(xy[0], xy[1], 0);
                }
                for (; frames > 0 && !Application.QuitRequested; frames--)
                {
                    Engine.Frame();
                }
            }
            var player = Object.FindObjectOfType<CharecterController>();
            System.Console.WriteLine(player == null ? $"{SceneManager.LoadedScene} cursor={Cursor.visible}"
                : $"{SceneManager.LoadedScene} time={player.Ui_Time.text} height={player.Ui_Text.text} at {player.transform.position} dead={player.Dead} '{player.Ui_FinalScore.text}' "
                + $"panel={player.GameOverPanel.gameObject.activeSelf} cursor={Cursor.visible} glass={player.LookingGlass.transform.position} platforms={Object.FindObjectsOfType<LevelPlatform>().Length}");
        }
        System.Console.WriteLine("quit");
    }

    public static void BuildScene(string sceneName)
    {
        var manager = new GameObject("Manager").AddComponent<ManagerBehaviour>();
        // Only the menu shows the cursor, and the menu gets nothing but this manager.
        manager.ShowCursor = sceneName == "Menu";
        if (sceneName == "Menu")
        {
            return;
        }

        // The floor is a live 40 by 1 box at the origin. Its top at y 0.5 meets the bottom of the
        // 2-high player capsule placed at y 1.5.
        Box("Floor", "Platform", new Vector3(40, 1, 4), true).AddComponent<LevelPlatform>();
        var generator = new GameObject("LevelGenerator").AddComponent<LevelGenerator>();
        generator.PlatformObject = Box("Platform", "Platform", new Vector3(8, 1, 4), false).AddComponent<LevelPlatform>();
        generator.Spikes = new GameObject("Spikes");
        generator.Spikes.SetActive(false);
        // The spike is 0.5 high and raised 0.25, so it stands on the origin of the inactive Spikes
        // group that the generator copies.
        var spike = Box("Spike", "Spike", new Vector3(1, 0.5f, 1), true).transform;
        spike.SetParent(generator.Spikes.transform);
        spike.localPosition = new Vector3(0, 0.25f, 0);
        generator.WallSpikesObject = Box("WallSpikes", "Spike", new Vector3(1, 2, 1), false);
        generator.FreeSpaceCollider = Box("FreeSpace", "Untagged", new Vector3(8, 3, 4), false).GetComponent<Collider>();
        // The mask holds bits 10 and 11, value 3072. Layer 10 is the one Box gives platforms, and
        // the tests show a touched platform moving to layer 11.
        generator.CheckBoundLayer = new LayerMask { value = (1 << 10) | (1 << 11) };
        // The slots are children of the generator, so they follow it. Platform slots sit 10 units
        // to either side at height 4, and wall-spike slots sit 5 to either side at height 2.5.
        generator.PlatformPositions = new[] { Slot(generator.transform, -10, 4), Slot(generator.transform, 10, 4) };
        generator.WallSpikesPositions = new[] { Slot(generator.transform, -5, 2.5f), Slot(generator.transform, 5, 2.5f) };
        generator.SpikeChance = 25;
        generator.WallSpikeChance = 20;
        generator.StartPlatforms = 5;

        var player = new GameObject("Player");
        player.transform.position = new Vector3(0, 1.5f, 0);
        player.AddComponent<Rigidbody>();
        player.AddComponent<CapsuleCollider>();
        var controller = player.AddComponent<CharecterController>();
        controller.JumpForce = 12;
        controller.DashForce = 10;
        controller.walkSpeedSound = 0.3f;
        controller.levelGenerator = generator;
        controller.Ui_Text = Text("Height");
        controller.Ui_Text.text = "0";
        controller.Ui_Time = Text("Time");
        controller.Ui_FinalScore = Text("FinalScore");
        controller.WalkDust = player.AddComponent<ParticleSystem>();
        controller.JumpSound = player.AddComponent<AudioSource>();
        controller.WalkSound = player.AddComponent<AudioSource>();
        controller.LandSound = player.AddComponent<AudioSource>();
        controller.DashSound = player.AddComponent<AudioSource>();
        controller.GameOverPanel = new GameObject("GameOverPanel").AddComponent<RectTransform>();
        controller.GameOverPanel.gameObject.SetActive(false);

        // Camera.main finds the camera by this tag.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 2, -15);
        camera.AddComponent<Camera>();
        var followPlayer = camera.AddComponent<FollowPlayer>();
        followPlayer.Player = controller;
        followPlayer.Speed = 0.5f;
        followPlayer.SpeedMulty = 4;
        followPlayer.MaxDistanceForPlayer = 6;

        controller.LookingGlass = new GameObject("LookingGlass");
        controller.LookingGlass.AddComponent<MouseFollow>();
    }

    // An inactive box is a prefab, only copied. Platforms start on layer 10, hidden.
    private static GameObject Box(string name, string tag, Vector3 size, bool active)
    {
        var box = new GameObject(name) { tag = tag, layer = tag == "Platform" ? 10 : 0 };
        box.AddComponent<BoxCollider>().size = size;
        box.SetActive(active);
        return box;
    }

    private static Transform Slot(Transform parent, float x, float y)
    {
        var slot = new GameObject("Slot").transform;
        slot.SetParent(parent);
        slot.localPosition = new Vector3(x, y, 0);
        return slot;
    }

    private static TextMeshProUGUI Text(string name) => new GameObject(name).AddComponent<TextMeshProUGUI>();
}

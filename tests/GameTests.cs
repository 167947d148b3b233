/*
 * Plays the level built by Program.BuildScene on the stub engine, one Engine.Frame at a time. The
 * tests check walking, jumping, dashing, landing, the level generator, death and scoring, the
 * camera, the manager and the looking glass. Each test starts from LoadMainLevel, then holds keys
 * for a number of frames or drops the player onto a platform. Expected numbers come from the
 * stub's fixed 0.02 s frame and its 9.81 gravity. Scene, input and time are static stub state
 * shared by all tests: the reload drops earlier objects, but the frame clock keeps counting.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GameTests
{
    /// <summary>
    /// Seed 1 fixes the layout, and with both spike chances at zero no spikes or wall spikes
    /// appear. The five frames let every Start run first.
    /// </summary>
    private static CharecterController LoadMainLevel()
    {
        Random.InitState(1);
        SceneManager.SceneBuilder = Program.BuildScene;
        SceneManager.LoadScene("MainLevel");
        var player = Object.FindObjectOfType<CharecterController>();
        player.levelGenerator.SpikeChance = 0;
        player.levelGenerator.WallSpikeChance = 0;
        Run(5);
        return player;
    }

    private static void Run(int frames, params KeyCode[] keys)
    {
        // The keys are held for every frame of this call, and passing none releases them all.
        Input.HeldKeys = keys.ToHashSet();
        for (var i = 0; i < frames; i++)
        {
            Engine.Frame();
        }
    }

    private static Transform Platform(int number) => Object.FindObjectsOfType<LevelPlatform>().Single(p => p.PlatformNumber == number).transform;

    private static void DropOn(CharecterController player, Transform platform)
    {
        // The player starts two units above the platform and gets 30 frames, 0.6 s, to fall and
        // land.
        player.transform.position = platform.position + new Vector3(0, 2, 0);
        Run(30);
    }

    [Fact]
    public void TimerShowsWholeSecondsSinceTheStart()
    {
        var player = LoadMainLevel();
        // With the five loading frames this makes 75 frames, 1.5 s at 0.02 s each, which shows as
        // whole seconds.
        Run(70);
        Assert.Equal("00:01", player.Ui_Time.text);
    }

    [Fact]
    public void WalkPushesSidewaysUpToEightAndStopsWithoutInput()
    {
        var player = LoadMainLevel();
        var body = player.GetComponent<Rigidbody>();
        Run(13, KeyCode.D);
        Assert.Equal(9f, body.velocity.x, 3);
        Assert.True(player.WalkDust.isPlaying);
        Run(2);
        Assert.Equal(0f, body.velocity.x);
    }

    [Fact]
    public void JumpLiftsOnlyFromTheGroundAndFallingPullsHarder()
    {
        var player = LoadMainLevel();
        var body = player.GetComponent<Rigidbody>();
        Run(3, KeyCode.W);
        // Worked: 12 - 2 * 0.1962 = 11.6076, that is two gravity steps after the jump's push.
        Assert.Equal(player.JumpForce - 2 * 9.81f * 0.02f, body.velocity.y, 3);
        while (body.velocity.y >= 0)
        {
            Run(1);
        }
        var falling = body.velocity.y;
        Run(1);
        // One falling frame loses 29.81 * 0.02 = 0.5962: the stub's 9.81 gravity plus 20 more.
        Assert.Equal(falling - 29.81f * 0.02f, body.velocity.y, 3);
    }

    [Fact]
    public void DashPushesAlongTheSidewaysMotionOncePerAirborneStretch()
    {
        var player = LoadMainLevel();
        var body = player.GetComponent<Rigidbody>();
        player.transform.position = new Vector3(0, 5, 0);
        Run(8, KeyCode.D);
        Run(3, KeyCode.D, KeyCode.Space);
        // Walk speed 9 plus DashForce 10 gives 19.
        Assert.Equal(9 + player.DashForce, body.velocity.x, 3);
        // Two frames on the floor let the next airborne Space dash again, which brings the speed
        // to 29.
        player.transform.position = new Vector3(0, 1.5f, 0);
        Run(2, KeyCode.D, KeyCode.Space);
        player.transform.position = new Vector3(0, 5, 0);
        Run(1, KeyCode.D, KeyCode.Space);
        Assert.Equal(9 + 2 * player.DashForce, body.velocity.x, 3);
    }

    [Fact]
    public void LandingRevealsThePlatformAndOnlyRaisesTheHeight()
    {
        var player = LoadMainLevel();
        DropOn(player, Platform(2));
        Assert.Equal(11, Platform(2).gameObject.layer);
        Assert.Equal("2", player.Ui_Text.text);
        DropOn(player, Platform(1));
        Assert.Equal("2", player.Ui_Text.text);
    }

    [Fact]
    public void GeneratorKeepsStartPlatformsAboveTheHighestTouchedAndSkipsFilledSlots()
    {
        var player = LoadMainLevel();
        var generator = player.levelGenerator;
        DropOn(player, Platform(2));
        // The floor is 0 and the touched platform is 2, and StartPlatforms keeps 5 more above it,
        // giving platforms 0 through 7.
        Assert.Equal(Enumerable.Range(0, 8), Object.FindObjectsOfType<LevelPlatform>().Select(p => p.PlatformNumber));
        for (var number = 8; number < 12; number++)
        {
            // Moving platform 1 into slot 0 leaves slot 1 as the only free slot for each new
            // platform.
            Platform(1).position = generator.PlatformPositions[0].position;
            var free = generator.PlatformPositions[1].position;
            generator.GenerateNextPlatform();
            Assert.Equal(free, Platform(number).position);
        }
    }

    [Fact]
    public void SpikesEndTheRunWithTheFinalScoreAndStopTheTimerAndCamera()
    {
        var player = LoadMainLevel();
        var camera = Object.FindObjectOfType<FollowPlayer>().transform;
        DropOn(player, Platform(5));
        // 5 + 30 + 465 frames make 500, which is 10 s, before the spiked platform 11 is made.
        Run(465);
        player.levelGenerator.SpikeChance = 100;
        player.levelGenerator.GenerateNextPlatform();
        var spike = Platform(11).GetChild(0).GetChild(0);
        // The player goes 1.25 above the spike's centre: the spike's half height 0.25 plus the
        // capsule's half height 1, so the player stands on it.
        var standing = spike.position + new Vector3(0, 1.25f, 0);
        player.transform.position = standing;
        Run(1);
        var cameraPosition = camera.position;
        Run(10);
        Assert.True(player.Dead);
        Assert.Equal(standing, player.transform.position);
        Assert.Equal(cameraPosition, camera.position);
        Assert.Equal("00:09", player.Ui_Time.text);
        Assert.Equal(11, spike.gameObject.layer);
        Assert.True(player.GameOverPanel.gameObject.activeSelf);
        Assert.False(player.LookingGlass.activeSelf);
        // Height 5 after 10 s: floor(5 * 100 / 10^0.25).
        Assert.Equal("Score: 281", player.Ui_FinalScore.text);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void CameraRisesFasterWhileThePlayerIsFarAbove()
    {
        var player = LoadMainLevel();
        var camera = Object.FindObjectOfType<FollowPlayer>();
        var y = camera.transform.position.y;
        Run(10);
        DropOn(player, Platform(3));
        // Worked: (10 + 30 * 4) * 0.5 * 0.02 = 1.3. That is ten frames at Speed, then the thirty
        // frames of the drop at Speed * SpeedMulty.
        Assert.Equal(y + (10 + 30 * camera.SpeedMulty) * camera.Speed * 0.02f, camera.transform.position.y, 3);
        Assert.Equal(player.transform.position.x, camera.transform.position.x);
    }

    [Fact]
    public void ManagerShowsTheCursorLoadsTheScenesAndQuitsOnEscape()
    {
        LoadMainLevel();
        Assert.False(Cursor.visible);
        Object.FindObjectOfType<ManagerBehaviour>().LoadMenu();
        // One frame lets the menu's manager run and show the cursor.
        Run(1);
        Assert.True(Cursor.visible);
        Object.FindObjectOfType<ManagerBehaviour>().LoadMainLevel();
        Assert.NotNull(Object.FindObjectOfType<CharecterController>());
        Run(1, KeyCode.Escape);
        Assert.True(Application.QuitRequested);
    }

    [Fact]
    public void LookingGlassStandsElevenUnitsAlongTheMouseRay()
    {
        LoadMainLevel();
        Input.mousePosition = new Vector3(960, 1080, 0);
        Run(1);
        // The top of the screen is 30 degrees up, half the field of view.
        var offset = Object.FindObjectOfType<MouseFollow>().transform.position - Camera.main.transform.position;
        // sin 30° * 11 = 5.5 up, and cos 30° * 11 ≈ 9.53 ahead.
        Assert.Equal(11 * 0.5f, offset.y, 3);
        Assert.Equal(11 * 0.866f, offset.z, 2);
    }
}

/*
 * Runs the example host once with console output caught in a shared log. The plugin is then
 * checked two ways: by matching lines printed during that scripted run, and by placing the host's
 * player and stepping single frames. The static constructor redirects output before Host.Main, so
 * the plugin's lines are in the log too. Every test shares one world and one player. Run sets
 * position, heading and SkiPhysics's speed, steps one frame and reads the speed back.
 */
using HarmonyLib;
using JotunnModStub;
using UnityEngine;
using Xunit;

public class PluginTests
{
    private static readonly StringWriter Log = new();
    private static readonly Player Player;

    // The example runs once: its output shows the jobs.
    static PluginTests()
    {
        Console.SetOut(Log);
        Host.Main();
        Player = Host.Player;
    }

    /// <summary>
    /// A ref to SkiPhysics's private static speed, so that tests can write it as well as read it.
    /// </summary>
    private static ref float Speed => ref AccessTools.StaticFieldRefAccess<float>(typeof(SkiPhysics), "speed");

    // A frame for the local player above the slope at z with a heading and a speed.
    private static float Run(float z, float heading, float speed, float height = 0)
    {
        (Player.transform.position, Player.transform.rotation, Speed) = (Host.OnSlope(z) + Vector3.up * height, Quaternion.Euler(0, heading, 0), speed);
        Engine.Frame();
        return Speed;
    }

    [Fact]
    public void Start_LogsAndPatchesBothMethods()
    {
        Assert.StartsWith("Skis has landed", Log.ToString());
        Assert.All(new[] { typeof(Player).GetMethod("SetControls"), AccessTools.Method(typeof(Character), "UpdateWalking") },
            m => Assert.Equal("com.Lanmedor.Skis", Harmony.GetPatchInfo(m).Prefixes.Single().owner));
    }

    [Fact]
    public void AddSkis_RegistersTheItemWithTheBundlesModelOnceAndLeavesTheBaseAlone()
    {
        // Resources print as (item, amount) tuples. The skis' status effect is False while the
        // belt check below finds the belt's still set, so the change was made on the copy only.
        Assert.Contains("Skis: A pair of skis. piece_workbench: (FineWood, 10) (WolfPelt, 2) status effect: False icon: True", Log.ToString());
        GameObject skis = Host.Db.GetItemPrefab("Skis");
        Assert.Equal("False True True True False (0, 180, 0) (0.00, -0.12, 0.00) False (0, 180, 0) (0.10, -0.12, 0.00)", string.Join(" ", skis.GetComponentsInChildren<Renderer>(true)
            .Select(r => $"{r.enabled}").Concat(skis.GetComponentsInChildren<SkiTilt>(true).Select(t => $"{t.gameObject.activeInHierarchy} {t.Rotation:F0} {t.Position:F2}"))));
        var belt = Host.Db.GetItemPrefab("BeltStrength").GetComponent<ItemDrop>();
        Assert.True(belt.GetComponentsInChildren<Renderer>().Single().enabled && belt.m_itemData.m_shared.m_equipStatusEffect != null);
        // A second world load: the new ObjectDB's Start raises VanillaPrefabsAvailable again, and
        // Skis must still exist only once across both databases.
        Host.StartObjectDB();
        Engine.Frame();
        Assert.Single(Host.Db.m_items.Concat(ObjectDB.instance.m_items), item => item.name == "Skis");
    }

    // 0.12 below each foot along the slope's normal, the right ski 0.1 aside.
    [Fact]
    public void SkiTilt_LaysTheSkisOnTheGround()
    {
        // The ground's normal, pitched 20°, is (0, cos 20°, sin 20°) ≈ (0, 0.940, 0.342), and 0.12
        // against it gives (0, −0.113, −0.041).
        Assert.Contains("offset=(0.000, -0.113, -0.041)", Log.ToString());
        Assert.Contains("offset=(0.100, -0.113, -0.041)", Log.ToString());
    }

    [Fact]
    public void Report_LogsTheRenderersOneSecondAfterTheSkisAppear() =>
        Assert.Matches(@"\n1s .*\s+attach_LeftFoot: renderers found = 1\s+.*SkiModel visible=True size=\(0.000, 0.000, 0.000\)", Log.ToString());

    [Fact]
    public void SkiControls_PushAndTurn() =>
        Assert.Matches(@"0.5s .* speed 2.90 heading 0 stamina 95.0[\s\S]*1.5s .* speed 4.47 heading 36", Log.ToString());

    [Fact]
    public void SkiPhysics_SlidesBrakesAndStopsAtTheWall() =>
        Assert.Matches(@"2.5s .* speed 1.94[\s\S]*5.5s \(1.76, -5.22, 14.33\) speed 0.07", Log.ToString());

    [Fact]
    public void Rules_GameInputBlankedWallContactFlightOtherPlayersAndUnequipping()
    {
        var (player, body) = (Traverse.Create(Player), Player.GetComponent<Rigidbody>());
        // Auto-run is forced on and Forward and AutoRun are held. Even so, with skis on, the frame
        // must end with no move direction and auto-run off.
        player.Field("m_autoRun").SetValue(true);
        ZInput.SetButton("Forward", true);
        ZInput.SetButton("AutoRun", true);
        Run(2, 0, 0);
        Assert.Equal((Vector3.zero, false), (player.Field<Vector3>("m_moveDir").Value, player.Field<bool>("m_autoRun").Value));
        // A wall met 84% head-on keeps 16% of the speed, then stops it.
        Assert.InRange(Run(Host.WallDistance - 0.4f, 30, 5), 0.5f, 1);
        Engine.Frame();
        Assert.Equal(0, Speed);
        // Three units above the slope the player is off the ground, and the returned speed must
        // stay 5.
        Assert.Equal(5, Run(2, 0, 5, 3));
        // Another player, and the local one without skis, walk as usual; the speed resets.
        Player.m_localPlayer = null;
        Player.SetControls(Vector3.forward, false, false, false, false, false);
        // With no local player, FixedUpdate skips SetControls. The forward direction set just
        // above stays, and UpdateWalking gives 1·2 = 2 along z.
        Assert.Equal((5, 2), (Run(2, 0, 5), MathF.Round(body.linearVelocity.z, 1)));
        Player.m_localPlayer = Player;
        Player.UnequipItem(Host.Db.m_recipes[0].m_item.m_itemData);
        // Forward and AutoRun are still held, so the local player's controls give forward again
        // and walking gives a z velocity of 2, while the speed drops to 0.
        Assert.Equal((0, 2), (Run(2, 0, 5), MathF.Round(body.linearVelocity.z, 1)));
    }
}

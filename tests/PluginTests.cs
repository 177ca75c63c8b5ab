using HarmonyLib;
using JotunnModStub;
using UnityEngine;
using Xunit;

public class PluginTests
{
    private static readonly StringWriter Log = new();
    private static readonly Player Player;

    // The example runs once, loading the plugin: its output shows the jobs, and the rules are tried after it.
    static PluginTests()
    {
        Console.SetOut(Log);
        Host.Main();
        Player = Host.Player;
    }

    [Fact]
    public void Start_LogsLoadsTheBundleAndPatchesBothMethods()
    {
        Assert.StartsWith("Skis has landed", Log.ToString());
        Assert.NotNull(Traverse.Create(Host.Plugins.Single()).Field("bundle").GetValue());
        Assert.All(new[] { typeof(Player).GetMethod("SetControls"), AccessTools.Method(typeof(Character), "UpdateWalking") },
            m => Assert.Equal("com.Lanmedor.Skis", Harmony.GetPatchInfo(m).Prefixes.Single().owner));
    }

    [Fact]
    public void AddSkis_RegistersTheItemOnceAndLeavesTheBaseAlone()
    {
        Assert.Contains("Skis: A pair of skis. piece_workbench: (FineWood, 10) (WolfPelt, 2) status effect: False icon: True", Log.ToString());
        GameObject skis = Host.Db.GetItemPrefab("Skis");
        Assert.Equal("False True True True attach_LeftFoot False (0, 180, 0) (0.00, -0.12, 0.00) attach_RightFoot False (0, 180, 0) (0.10, -0.12, 0.00)",
            string.Join(" ", skis.GetComponentsInChildren<Renderer>(true).Select(r => $"{r.enabled}").Concat(skis.GetComponentsInChildren<SkiTilt>(true)
            .Select(t => $"{t.name} {t.gameObject.activeInHierarchy} {t.Rotation:F0} {t.Position:F2}"))));
        var belt = Host.Db.GetItemPrefab("BeltStrength").GetComponent<ItemDrop>();
        Assert.True(belt.GetComponentsInChildren<Renderer>().Single().enabled && belt.m_itemData.m_shared.m_equipStatusEffect != null);
        Host.StartObjectDB();
        Engine.Frame();
        Assert.Single(Host.Db.m_items.Concat(ObjectDB.instance.m_items), item => item.name == "Skis");
    }

    // Each ski lies 0.12 below its foot along the normal of the 20 degree slope, the right one 0.1 to the side;
    // the report comes one second after the skis appear.
    [Fact]
    public void SkiTiltAndReport_LayTheSkisOnTheGroundAndLogTheirRenderers()
    {
        Assert.Matches(@"\n1s .*\s+attach_LeftFoot\(Clone\): renderers found = 1\s+.*size=\(0.000, 0.000, 0.000\) offset=\(0.000, -0.113, -0.041\)" +
            @"\s+.*\s+.*offset=\(0.100, -0.113, -0.041\)", Log.ToString());
    }

    // Pushing drains stamina, turning, braking, and the wall stops the skier.
    [Fact]
    public void SkiControlsAndPhysics_PushTurnBrakeAndSlideIntoTheWall()
    {
        Assert.Contains("0.5s (0.00, -0.26, 0.73) speed 2.90 heading 0 stamina 95.0", Log.ToString());
        Assert.Contains("1.5s (0.57, -1.50, 4.12) speed 4.47 heading 36", Log.ToString());
        Assert.Contains("2.5s (1.76, -2.85, 7.83) speed 1.94", Log.ToString());
        Assert.Contains("5.5s (1.76, -5.22, 14.33) speed 0.07", Log.ToString());
    }
}

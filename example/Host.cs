// The host's part: loads the plugin as BepInEx does, builds a small world and prints a short ski run.
using System.Reflection;
using BepInEx;
using UnityEngine;

public static class Host
{
    public const float SlopeAngle = 20, WallDistance = 15;
    public static Component[] Plugins;
    public static ObjectDB Db;
    public static Player Player;

    public static void Main()
    {
        Start();
        var skis = Db.GetItemPrefab("Skis").GetComponent<ItemDrop>().m_itemData;
        Recipe recipe = Db.m_recipes.Single();
        Console.WriteLine($"{skis.m_shared.m_name}: {skis.m_shared.m_description} {recipe.m_craftingStation}: {string.Join(" ", recipe.m_resources)} " +
            $"status effect: {skis.m_shared.m_equipStatusEffect != null} icon: {skis.m_shared.m_icons[0] != null}");
        Player.EquipItem(skis);
        // Push off, slide, turn right and back left, brake, slide on into the wall.
        for (int frame = 1; frame <= 300; frame++)
        {
            ZInput.SetButton("Forward", frame <= 25);
            ZInput.SetButton("Right", frame > 55 && frame <= 80);
            ZInput.SetButton("Left", frame > 80 && frame <= 105);
            ZInput.SetButton("Jump", frame > 105 && frame <= 130);
            Engine.Frame();
            if (frame % 25 == 0)
            {
                Console.WriteLine($"{frame / 50f}s {Player.transform.position:F2} speed {Player.GetComponent<Rigidbody>().linearVelocity.magnitude:F2} " +
                    $"heading {Vector3.Angle(Vector3.forward, Player.transform.forward):F0} stamina {Player.m_stamina:F1}");
            }
        }
    }

    // The item database, a slope with a wall across it downhill and the local player at its top.
    public static void Start()
    {
        Plugins = Assembly.Load("JotunnModStub").GetTypes().Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.IsDefined(typeof(BepInPlugin)))
            .Select(t => new GameObject(t.Name).AddComponent(t)).ToArray();
        Db = StartObjectDB();
        foreach (var (layer, position, tilt) in new[] { ("terrain", Vector3.zero, SlopeAngle), ("static_solid", OnSlope(WallDistance), -90) })
        {
            var plane = new GameObject(layer) { layer = LayerMask.NameToLayer(layer) };
            (plane.transform.position, plane.transform.rotation) = (position, Quaternion.Euler(tilt, 0, 0));
            plane.AddComponent<Collider>();
        }
        var body = new GameObject("Player");
        body.AddComponent<Rigidbody>();
        body.AddComponent<ZSyncAnimation>();
        new GameObject("LeftFoot").transform.SetParent(body.transform, false);
        new GameObject("RightFoot").transform.SetParent(body.transform, false);
        Player = Player.m_localPlayer = body.AddComponent<Player>();
        Engine.Frame();
    }

    public static ObjectDB StartObjectDB()
    {
        var belt = new GameObject("BeltStrength");
        new GameObject("belt_model").AddComponent<MeshRenderer>().transform.SetParent(belt.transform, false);
        var item = belt.AddComponent<ItemDrop>().m_itemData;
        (item.m_shared.m_name, item.m_shared.m_equipStatusEffect, item.m_dropPrefab) = ("$item_beltstrength", new(), belt);
        ObjectDB db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
        db.m_items.Add(belt);
        return db;
    }

    public static Vector3 OnSlope(float z) => new(0, -z * MathF.Tan(SlopeAngle / Mathf.Rad2Deg), z);
}

// The host's part: loads the plugin as BepInEx does, builds a small world and prints a short ski run.
using System.Reflection;
using BepInEx;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// SlopeAngle is the ground's pitch in degrees. WallDistance is the z at which the wall crosses
    /// the slope, so the wall sits at OnSlope(15).
    /// </summary>
    public const float SlopeAngle = 20, WallDistance = 15;
    public static ObjectDB Db;
    public static Player Player;

    // The item database, a slope with a wall across it downhill and the local player at its top.
    public static void Main()
    {
        // Each BaseUnityPlugin subclass marked BepInPlugin gets its own GameObject. AddComponent
        // sends Awake at once, so a plugin's Awake runs before the ObjectDB and the world exist,
        // and its Start waits for the first Engine.Frame.
        foreach (Type plugin in Assembly.Load("JotunnModStub").GetTypes().Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.IsDefined(typeof(BepInPlugin))))
        {
            new GameObject(plugin.Name).AddComponent(plugin);
        }
        Db = StartObjectDB();
        // A pitch of −90° turns the wall's up, which is its collision normal, to (0, 0, −1),
        // facing back uphill toward the skier.
        foreach (var (name, position, tilt) in new[] { ("Ground", Vector3.zero, SlopeAngle), ("Wall", OnSlope(WallDistance), -90) })
        {
            var plane = new GameObject(name);
            (plane.transform.position, plane.transform.rotation) = (position, Quaternion.Euler(tilt, 0, 0));
            plane.AddComponent<Collider>();
        }
        var body = new GameObject("Player");
        body.AddComponent<Rigidbody>();
        body.AddComponent<ZSyncAnimation>();
        // EquipItem puts each attach_<Bone> child of an item under the body's child named <Bone>,
        // so these two names decide where attach_LeftFoot and attach_RightFoot go.
        new GameObject("LeftFoot").transform.SetParent(body.transform, false);
        new GameObject("RightFoot").transform.SetParent(body.transform, false);
        Player = Player.m_localPlayer = body.AddComponent<Player>();
        // The first frame sends Start to ObjectDB, which raises VanillaPrefabsAvailable. Single
        // below then needs exactly one recipe to be registered by this frame.
        Engine.Frame();
        Recipe recipe = Db.m_recipes.Single();
        var skis = recipe.m_item.m_itemData;
        Console.WriteLine($"{skis.m_shared.m_name}: {skis.m_shared.m_description} {recipe.m_craftingStation}: {string.Join(" ", recipe.m_resources)} " +
            $"status effect: {skis.m_shared.m_equipStatusEffect != null} icon: {skis.m_shared.m_icons[0] != null}");
        Player.EquipItem(skis);
        // Push off, slide, turn right and back left, brake, slide on into the wall.
        for (int frame = 1; frame <= 300; frame++)
        {
            foreach (var (key, from) in new[] { ("Forward", 0), ("Right", 55), ("Left", 80), ("Jump", 105) })
            {
                // A button is held from frame from+1 through from+25: Forward 1–25, Right 56–80,
                // Left 81–105, Jump 106–130.
                ZInput.SetButton(key, frame > from && frame <= from + 25);
            }
            Engine.Frame();
            // Each frame is 0.02 s, so frame/50 is seconds: frame 75 prints 1.5s.
            if (frame % 25 == 0)
            {
                Console.WriteLine($"{frame / 50f}s {Player.transform.position:F2} speed {Player.GetComponent<Rigidbody>().linearVelocity.magnitude:F2} " +
                    $"heading {Vector3.Angle(Vector3.forward, Player.transform.forward):F0} stamina {Player.m_stamina:F1}");
            }
        }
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

    /// <summary>
    /// Ground height at z is −z·tan 20°, so z = 15 gives y ≈ −5.46; the point lies on the ground
    /// plane through the origin.
    /// </summary>
    public static Vector3 OnSlope(float z) => new(0, -z * MathF.Tan(SlopeAngle / Mathf.Rad2Deg), z);
}

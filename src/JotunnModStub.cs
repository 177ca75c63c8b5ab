/*
 * Registers a craftable ski item and, while a player wears it, replaces that player's walking with
 * sliding. The item is cloned from an existing equipment prefab. The clone's own renderers are
 * hidden, and a ski model from an embedded asset bundle is attached at the root and in two foot
 * containers. A SkiTilt under each foot container lays its ski flat on the ground below it every
 * frame. Two Harmony patches act only on the local player and only while a SkiTilt exists among
 * that player's children. SkiControls stores steer, push and brake input and blanks normal input,
 * and SkiPhysics uses those stored values in place of UpdateWalking, keeping a static speed.
 */
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using HarmonyLib;
using UnityEngine;

namespace JotunnModStub
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal class JotunnModStub : BaseUnityPlugin
    {
        public const string PluginGUID = "com.Lanmedor.Skis";
        // Readable name inside BepInEx
        public const string PluginName = "Skis";
        // Plugin SemVer version
        public const string PluginVersion = "0.0.1";

        // The custom localization contains your translations
        public static CustomLocalization Localization = LocalizationManager.Instance.GetLocalization();

        /// <summary>
        /// Loaded in Awake and read later in AddSkis, so it must exist before vanilla prefabs
        /// become available.
        /// </summary>
        private AssetBundle bundle;

        private void Awake()
        {
            Jotunn.Logger.LogInfo($"{PluginName} has landed");

            bundle = AssetUtils.LoadAssetBundleFromResources("skis", GetType().Assembly);

            // The item clones a vanilla prefab, so it can only be built once those prefabs exist.
            PrefabManager.OnVanillaPrefabsAvailable += AddSkis;

            new Harmony(PluginGUID).PatchAll();
        }

        private void AddSkis()
        {
            var config = new ItemConfig
            {
                Name = PluginName,
                Description = "A pair of skis.",
                CraftingStation = "piece_workbench",
                Requirements = new[]
                {
                    new RequirementConfig("FineWood", 10),
                    new RequirementConfig("WolfPelt", 2)
                }
            };

            // Clones the existing prefab named "BeltStrength" under the new name, so the skis keep
            // that item's equipment behaviour.
            CustomItem item = new CustomItem(PluginName, "BeltStrength", config);
            GameObject prefab = item.ItemPrefab;

            // Passing true also reaches inactive children, so none of the base item's meshes
            // remain visible.
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                renderer.enabled = false;
            }

            GameObject model = bundle.LoadAsset<GameObject>("SkiModel");
            // A visible copy placed directly under the prefab root, named ground_model.
            Instantiate(model, prefab.transform).name = "ground_model";

            // Both feet get the same 180 degree Y turn, and the right ski sits 0.1 further along x
            // so the two skis do not overlap.
            AddToBone(prefab, model, "LeftFoot", new Vector3(0, 180, 0), new Vector3(0, -0.12f, 0));
            AddToBone(prefab, model, "RightFoot", new Vector3(0, 180, 0), new Vector3(0.1f, -0.12f, 0));

            // No equip effect
            item.ItemDrop.m_itemData.m_shared.m_equipStatusEffect = null;

            // If rendering returns null, the item keeps the icons cloned from the base prefab.
            Sprite icon = RenderManager.Instance.Render(new RenderManager.RenderRequest(model)
            {
                Rotation = RenderManager.IsometricRotation
            });

            if (icon != null)
            {
                item.ItemDrop.m_itemData.m_shared.m_icons = new[] { icon };
            }

            ItemManager.Instance.AddItem(item);
            // Unsubscribing stops a later OnVanillaPrefabsAvailable event from registering the
            // item a second time.
            PrefabManager.OnVanillaPrefabsAvailable -= AddSkis;
        }

        /// <summary>
        /// The bone name only forms the container's name; no bone transform is looked up here.
        /// </summary>
        private void AddToBone(GameObject prefab, GameObject model, string bone, Vector3 rotation, Vector3 position)
        {
            GameObject container = new GameObject("attach_" + bone);
            container.transform.SetParent(prefab.transform, false);
            // The container starts inactive, so its ski stays hidden until something activates it.
            container.SetActive(false);

            Instantiate(model, container.transform);

            SkiTilt tilt = container.AddComponent<SkiTilt>();
            tilt.Rotation = rotation;
            tilt.Position = position;
        }
    }

    public class SkiTilt : MonoBehaviour
    {
        public Vector3 Rotation;
        public Vector3 Position;

        private void Start()
        {
            // Report runs once, one second after start, and logs renderer count, visibility,
            // bounds size and offset.
            Invoke(nameof(Report), 1.0f);
        }

        private void Report()
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            Jotunn.Logger.LogInfo($"{name}: renderers found = {renderers.Length}");

            foreach (Renderer r in renderers)
            {
                Jotunn.Logger.LogInfo(name + ": " + r.name + " " +
                    $"visible={r.enabled && r.gameObject.activeInHierarchy} " +
                    $"size={r.bounds.size:F3} " +
                    $"offset={r.bounds.center - transform.position:F3}");
            }
        }

        /// <summary>
        /// LateUpdate runs after animation, so the pose set here is not overwritten by the foot
        /// animation.
        /// </summary>
        private void LateUpdate()
        {
            Character c = GetComponentInParent<Character>();
            if (c == null)
            {
                return;
            }

            Vector3 normal = Vector3.up;
            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain");
            // The ray starts 1 above the container and reaches 2, so ground from 1 above to 1
            // below counts; on a miss the normal stays up, as on flat ground.
            if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out RaycastHit hit, 2f, mask))
            {
                normal = hit.normal;
            }

            Quaternion footRot = Quaternion.LookRotation(Vector3.ProjectOnPlane(c.transform.forward, normal), normal);
            // Child 0 is the model copy that AddToBone placed as the container's only child.
            Transform model = transform.GetChild(0);
            model.rotation = footRot * Quaternion.Euler(Rotation);
            // The offset turns with the ground, so (0.1, -0.12, 0) stays 0.1 sideways and 0.12
            // below along the tilted axes.
            model.position = transform.position + footRot * Position;
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
    public static class SkiControls
    {
        public static float Turn;
        public static float Push;
        public static bool Brake;

        /// <summary>
        /// Turn takes sideways input and Push forward input, then every input is cleared so the
        /// game's own movement sees none.
        /// </summary>
        private static void Prefix(Player __instance, ref Vector3 movedir, ref bool jump, ref bool crouch, ref bool run, ref bool autoRun, ref bool dodge, ref bool ___m_autoRun)
        {
            if (__instance != Player.m_localPlayer)
            {
                return;
            }
            if (__instance.GetComponentInChildren<SkiTilt>() == null)
            {
                return;
            }
            Turn = movedir.x;
            Push = movedir.z;
            // Read straight from the button because the jump argument is zeroed below.
            Brake = ZInput.GetButton("Jump");
            movedir = Vector3.zero;
            jump = crouch = run = autoRun = dodge = false;
            ___m_autoRun = false;
        }
    }

    [HarmonyPatch(typeof(Character), "UpdateWalking")]
    public static class SkiPhysics
    {
        private const float BrakeStrength = 10f;
        private const float SpeedConstant = 8f;
        private const float Friction = 1f;
        private const float MaxSpeed = 20f;
        private const float TurnSpeed = 90f;
        private const float PushForce = 4f;
        private const float PushMaxSpeed = 4f;

        /// <summary>
        /// One value kept across frames; it is reset to 0 whenever the local player has no skis, so
        /// each new equip starts at rest.
        /// </summary>
        private static float speed;
        private static float nextLog;
        /// <summary>
        /// Separates the first frame of contact from continued contact with an obstacle.
        /// </summary>
        private static bool wasBlocked;

        /// <summary>
        /// Prints at most one message per half second.
        /// </summary>
        private static void DebugLog(string text)
        {
            if (Time.time < nextLog)
            {
                return;
            }
            nextLog = Time.time + 0.5f;
            Jotunn.Logger.LogInfo(text);
        }

        private static bool Prefix(Character __instance, float dt, Rigidbody ___m_body, ref float ___m_maxAirAltitude, ZSyncAnimation ___m_zanim)
        {
            if (__instance != Player.m_localPlayer)
            {
                return true;
            }
            if (__instance.GetComponentInChildren<SkiTilt>() == null)
            {
                speed = 0.0f;
                return true;
            }

            // Set before the ground check, so even in the air this field never holds a height
            // above the current one.
            ___m_maxAirAltitude = __instance.transform.position.y;
            ___m_zanim.SetFloat("forward_speed", 0f);
            ___m_zanim.SetFloat("sideway_speed", 0f);
            ___m_zanim.SetFloat("turn_speed", 0f);

            // Turn 1 at 90 degrees per second over dt 0.02 gives 1.8 degrees, applied in the air
            // as well.
            Quaternion heading = __instance.transform.rotation * Quaternion.Euler(0f, SkiControls.Turn * TurnSpeed * dt, 0f);
            __instance.transform.rotation = heading;
            ___m_body.rotation = heading;

            if (!__instance.IsOnGround())
            {
                // Airborne: speed is left unchanged and the body's velocity is left to physics.
                return false;
            }

            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain");
            Vector3 normal = Vector3.up;
            if (Physics.Raycast(__instance.transform.position + Vector3.up, Vector3.down, out RaycastHit hit, 2f, mask))
            {
                normal = hit.normal;
            }

            Vector3 alongSlope = Vector3.ProjectOnPlane(__instance.transform.forward, normal).normalized;
            Vector3 down = Vector3.ProjectOnPlane(Vector3.down, normal).normalized;

            // 1 when facing straight downhill, -1 uphill, 0 across the slope.
            float slope = Vector3.Dot(alongSlope, down);
            // Steepness factor: flat gives 0, a 30 degree slope 0.5, and 60 degrees or more 1.
            float steepness = Mathf.Clamp01(Vector3.Angle(Vector3.up, normal) / 60f);

            // Facing straight down a 30 degree slope: 1 * 0.5 * 8 adds 4 units per second each
            // second.
            speed += slope * steepness * SpeedConstant * dt;

            Player p = (Player)__instance;
            // Pushing raises speed toward 4 at 4 per second and drains run stamina, which falls to
            // half at full Run skill.
            if (SkiControls.Push > 0f && speed < PushMaxSpeed && p.HaveStamina(0f))
            {
                speed = Mathf.MoveTowards(speed, PushMaxSpeed, PushForce * dt);
                float drain = p.m_runStaminaDrain * Mathf.Lerp(1f, 0.5f, p.GetSkillFactor(Skills.SkillType.Run));
                p.UseStamina(drain * dt * Game.m_moveStaminaRate);
            }

            // Friction pulls speed toward zero from either sign at 1 per second.
            speed = Mathf.MoveTowards(speed, 0f, Friction * dt);

            if (SkiControls.Brake)
            {
                speed = Mathf.MoveTowards(speed, 0f, BrakeStrength * dt);
            }

            speed = Mathf.Clamp(speed, -MaxSpeed, MaxSpeed);

            // Horizontal sweep direction, flipped when sliding backward; Mathf.Sign(0) is 1, so at
            // rest it points forward.
            Vector3 move = alongSlope * Mathf.Sign(speed);
            move.y = 0f;
            move.Normalize();

            // Hits with normal.y below 0.5 (walls steeper than 60 degrees) block; gentler slopes
            // never do. The reach covers this frame's travel.
            bool blocked = Physics.SphereCast(
                __instance.transform.position + Vector3.up,
                0.3f,
                move,
                out RaycastHit obstacle,
                0.4f + Mathf.Abs(speed) * dt,
                mask) && obstacle.normal.y < 0.5f;

            if (blocked)
            {
                // Head-on gives 1, a 45 degree hit about 0.71, so first contact at 45 degrees
                // keeps about 29% of speed; later frames stop only above 0.7.
                float perpendicularity = Mathf.Clamp01(-Vector3.Dot(move, obstacle.normal));
                if (!wasBlocked)
                {
                    speed *= 1f - perpendicularity;
                }
                else if (perpendicularity > 0.7f)
                {
                    speed = 0f;
                }
            }
            wasBlocked = blocked;

            // Subtracting the normal presses the body into the ground by 1 unit per second,
            // keeping contact on the slope.
            ___m_body.linearVelocity = alongSlope * speed - normal;

            return false;
        }
    }
}

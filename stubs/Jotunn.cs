// Stand-in for BepInEx's plugin types and the Jotunn library. No network handshake; icons are blank sprites.
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour { }

    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) { }
    }
}

namespace Jotunn
{
    public static class Logger
    {
        public static void LogInfo(object data) => Console.WriteLine(data);
    }

    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }

    public enum VersionStrictness { Minor }

    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness versionStrictness) { }
    }

    public static class AssetUtils
    {
        public static AssetBundle LoadAssetBundleFromResources(string bundleName, Assembly resourceAssembly) => AssetBundle.LoadFromStream(
            resourceAssembly.GetManifestResourceStream(resourceAssembly.GetManifestResourceNames().First(n => n.EndsWith(bundleName))));
    }
}

namespace Jotunn.Configs
{
    public class ItemConfig
    {
        public string Name, Description, CraftingStation;
        public RequirementConfig[] Requirements;
    }

    public class RequirementConfig(string item, int amount)
    {
        public string Item = item;
        public int Amount = amount;
    }
}

namespace Jotunn.Entities
{
    public class CustomLocalization { }

    public class CustomItem
    {
        public GameObject ItemPrefab;
        public ItemDrop ItemDrop;
        public Recipe Recipe;

        public CustomItem(string name, string basePrefabName, Configs.ItemConfig itemConfig)
        {
            ItemPrefab = UnityEngine.Object.Instantiate(ObjectDB.instance.GetItemPrefab(basePrefabName), null);
            ItemPrefab.name = name;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            (ItemDrop.m_itemData.m_shared.m_name, ItemDrop.m_itemData.m_shared.m_description) = (itemConfig.Name, itemConfig.Description);
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            Recipe = new() { m_item = ItemDrop, m_craftingStation = itemConfig.CraftingStation, m_resources = itemConfig.Requirements.Select(r => (r.Item, r.Amount)).ToArray() };
        }
    }
}

namespace Jotunn.Managers
{
    public class LocalizationManager
    {
        public static LocalizationManager Instance = new();

        /// <summary>
        /// Returns a new empty object on each call, unlike Jotunn, which keeps one
        /// CustomLocalization per calling mod.
        /// </summary>
        public Entities.CustomLocalization GetLocalization() => new();
    }

    public class PrefabManager
    {
        public static event Action OnVanillaPrefabsAvailable;

        internal static void VanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
    }

    public class ItemManager
    {
        public static ItemManager Instance = new();

        /// <summary>
        /// Adds straight into the current ObjectDB here, unlike Jotunn, which keeps the item and
        /// adds it to each ObjectDB as that loads.
        /// </summary>
        public void AddItem(Entities.CustomItem customItem)
        {
            ObjectDB.instance.m_items.Add(customItem.ItemPrefab);
            ObjectDB.instance.m_recipes.Add(customItem.Recipe);
        }
    }

    public class RenderManager
    {
        public static RenderManager Instance = new();
        public static Quaternion IsometricRotation;

        public Sprite Render(RenderRequest renderRequest) => new();

        public class RenderRequest(GameObject target)
        {
            public GameObject Target = target;
            public Quaternion Rotation;
        }
    }
}

// Stand-in for the game's own classes (global namespace, as in the game), only what is called.
using UnityEngine;

public class StatusEffect : ScriptableObject { }

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();
        public GameObject m_dropPrefab;

        public class SharedData
        {
            public string m_name, m_description;
            public StatusEffect m_equipStatusEffect;
            public Sprite[] m_icons;
        }
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public string m_craftingStation;
    public (string item, int amount)[] m_resources;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
    private void Awake() => instance = this;
    // Jotunn's hook, on every world load.
    private void Start() => Jotunn.Managers.PrefabManager.VanillaPrefabsAvailable();
}

public class Character : MonoBehaviour
{
    protected Rigidbody m_body;
    protected ZSyncAnimation m_zanim;
    protected float m_maxAirAltitude;
    protected Vector3 m_moveDir;

    public bool IsOnGround() => Physics.Raycast(transform.position + Vector3.up, Vector3.down, out _, 1.2f, ~0);
    protected void Awake() => (m_body, m_zanim) = (GetComponent<Rigidbody>(), GetComponent<ZSyncAnimation>());
    protected virtual void FixedUpdate() => UpdateWalking(Time.fixedDeltaTime);

    private void UpdateWalking(float dt)
    {
        Vector3 velocity = transform.rotation * m_moveDir * 2;
        velocity.y = m_body.linearVelocity.y;
        m_body.linearVelocity = velocity;
    }
}

public class Humanoid : Character
{
    private readonly List<GameObject> m_attached = new();

    // An active copy of each attach_<Bone> goes under <Bone>.
    public void EquipItem(ItemDrop.ItemData item)
    {
        foreach (Transform a in item.m_dropPrefab.GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("attach_")))
        {
            m_attached.Add(Instantiate(a.gameObject, GetComponentsInChildren<Transform>().First(bone => "attach_" + bone.name == a.name)));
            m_attached.Last().SetActive(true);
        }
    }

    public void UnequipItem(ItemDrop.ItemData item)
    {
        m_attached.ForEach(Destroy);
        m_attached.Clear();
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public float m_stamina = 100, m_runStaminaDrain = 10, m_runSkill;
    private bool m_autoRun;

    public bool HaveStamina(float amount) => m_stamina > amount;
    public void UseStamina(float v) => m_stamina -= v;
    /// <summary>
    /// Ignores which skill is asked for and always returns m_runSkill over 100, whereas the game
    /// looks up the level of the given skill.
    /// </summary>
    public float GetSkillFactor(Skills.SkillType skill) => m_runSkill / 100;

    public void SetControls(Vector3 movedir, bool jump, bool crouch, bool run, bool autoRun, bool dodge)
    {
        m_autoRun |= autoRun;
        m_moveDir = m_autoRun ? Vector3.forward : movedir;
    }

    // The player controller's part.
    protected override void FixedUpdate()
    {
        if (this == m_localPlayer)
        {
            SetControls(new(Axis("Right") - Axis("Left"), 0, Axis("Forward") - Axis("Backward")), ZInput.GetButton("Jump"), false, false, ZInput.GetButton("AutoRun"), false);
        }
        base.FixedUpdate();
    }

    private static float Axis(string button) => ZInput.GetButton(button) ? 1 : 0;
}

public static class ZInput
{
    private static readonly HashSet<string> held = new();

    public static bool GetButton(string name) => held.Contains(name);
    // The keyboard's part, for the host.
    public static void SetButton(string name, bool down) => _ = down ? held.Add(name) : held.Remove(name);
}

// Animation is not rebuilt.
public class ZSyncAnimation : MonoBehaviour
{
    public void SetFloat(string name, float value) { }
}

public class Skills
{
    public enum SkillType { Run }
}

public class Game
{
    public static float m_moveStaminaRate = 1;
}

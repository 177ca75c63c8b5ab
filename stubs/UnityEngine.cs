// Stand-in for the Unity engine, only what is called. Nothing is rendered, a collider is an infinite plane,
// and layers are not kept: every collider is in every mask.
using System.Reflection;
using System.Runtime.CompilerServices;
using N = System.Numerics;

namespace UnityEngine;

public record struct Vector3(float x, float y, float z) : IFormattable
{
    public static implicit operator N.Vector3(Vector3 v) => new(v.x, v.y, v.z);
    public static implicit operator Vector3(N.Vector3 v) => new(v.X, v.Y, v.Z);
    public static Vector3 zero => default;
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 down => new(0, -1, 0);
    public static Vector3 forward => new(0, 0, 1);
    public float magnitude => ((N.Vector3)this).Length();
    /// <summary>
    /// A zero vector gives NaN components here, unlike Unity, which returns the zero vector when a
    /// vector is too small to normalize.
    /// </summary>
    public Vector3 normalized => this * (1 / magnitude);
    public static Vector3 operator +(Vector3 a, Vector3 b) => (N.Vector3)a + (N.Vector3)b;
    public static Vector3 operator -(Vector3 a, Vector3 b) => (N.Vector3)a - (N.Vector3)b;
    public static Vector3 operator *(Vector3 a, float d) => (N.Vector3)a * d;
    public void Normalize() => this = normalized;
    public static float Dot(Vector3 a, Vector3 b) => N.Vector3.Dot(a, b);
    public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal) => vector - planeNormal * (Dot(vector, planeNormal) / Dot(planeNormal, planeNormal));
    public static float Angle(Vector3 from, Vector3 to) => MathF.Acos(Mathf.Clamp(Dot(from.normalized, to.normalized), -1, 1)) * Mathf.Rad2Deg;
    public string ToString(string format, IFormatProvider provider) => $"({string.Join(", ", new[] { x, y, z }.Select(v => v.ToString(format, provider)))})";
}

public struct Quaternion
{
    private N.Quaternion q;

    public static Quaternion Euler(float x, float y, float z) => new() { q = N.Quaternion.CreateFromYawPitchRoll(y / Mathf.Rad2Deg, x / Mathf.Rad2Deg, z / Mathf.Rad2Deg) };
    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);
    public static Quaternion Inverse(Quaternion rotation) => new() { q = N.Quaternion.Inverse(rotation.q) };
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) => new() { q = N.Quaternion.CreateFromRotationMatrix(N.Matrix4x4.CreateWorld(default, -(N.Vector3)forward, upwards)) };
    public static Quaternion operator *(Quaternion a, Quaternion b) => new() { q = a.q * b.q };
    public static Vector3 operator *(Quaternion rotation, Vector3 point) => N.Vector3.Transform(point, rotation.q);
}

public static class Mathf
{
    public const float Rad2Deg = 180 / MathF.PI;

    public static float Clamp01(float value) => Math.Clamp(value, 0, 1);
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float MoveTowards(float current, float target, float maxDelta) => current + Math.Clamp(target - current, -maxDelta, maxDelta);
    public static float Sign(float f) => f >= 0 ? 1 : -1;
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float Abs(float f) => Math.Abs(f);
}

public struct Bounds { public Vector3 center, size; }

public struct RaycastHit { public Vector3 normal; }

public struct LayerMask
{
    public static int GetMask(params string[] layerNames) => ~0;
}

public static class Time { public static float time, fixedDeltaTime = 0.02f; }

public class Object
{
    private static HashSet<Object> inside;
    private static Dictionary<object, object> copies;

    public virtual string name { get; set; }

    // Field by field, as Unity's serialization does.
    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
        // Only a GameObject original works here, unlike Unity, which can also clone from a
        // component.
        inside = (original as GameObject).GetComponentsInChildren<Component>(true).SelectMany(c => new Object[] { c, c.gameObject }).ToHashSet();
        copies = new(ReferenceEqualityComparer.Instance);
        var copy = (GameObject)Copy(original);
        copy.transform.SetParent(parent, false);
        // Copies join the scene without getting Awake, unlike Unity, which sends Awake to copies
        // of active objects. The copy also keeps its original name, where Unity appends (Clone).
        Component.all.AddRange(copies.Values.OfType<Component>());
        return copy as T;
    }

    private static object Copy(object value)
    {
        if (value is null or string || value.GetType().IsValueType || value is Object o && !inside.Contains(o))
        {
            return value;
        }
        if (copies.TryGetValue(value, out object done))
        {
            return done;
        }
        var array = value as Array;
        object copy = copies[value] = array?.Clone() ?? RuntimeHelpers.GetUninitializedObject(value.GetType());
        for (int i = 0; i < array?.Length; i++)
        {
            ((Array)copy).SetValue(Copy(array.GetValue(i)), i);
        }
        for (Type t = value.GetType(); t != null; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                f.SetValue(copy, Copy(f.GetValue(value)));
            }
        }
        return copy;
    }

    public static void Destroy(Object obj)
    {
        // Removal is immediate here and only a GameObject is accepted, unlike Unity, which
        // destroys after the current update loop and can also remove a single component.
        var gameObject = (GameObject)obj;
        gameObject.transform.SetParent(null, false);
        Component.all.RemoveAll(gameObject.GetComponentsInChildren<Component>(true).Contains);
    }
}

public class GameObject : Object
{
    private bool active = true;
    private readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        AddComponent<Transform>();
    }

    public Transform transform => (Transform)components[0];
    public bool activeInHierarchy => active && (transform.parent?.gameObject.activeInHierarchy ?? true);
    public void SetActive(bool value) => active = value;
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public Component AddComponent(Type componentType)
    {
        var c = (Component)Activator.CreateInstance(componentType, true);
        c.gameObject = this;
        components.Add(c);
        Component.all.Add(c);
        // Awake runs even on an inactive object here, unlike Unity, which holds it back until the
        // object is first active.
        Engine.Send(c, "Awake");
        return c;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => includeInactive || activeInHierarchy
        ? components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray()
        : new T[0];
}

public class Component : Object
{
    internal static readonly List<Component> all = new();
    internal static IEnumerable<T> Active<T>() where T : Component => all.OfType<T>().Where(c => c.gameObject.activeInHierarchy);

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => GetComponent<T>() is T c ? c : transform.parent == null ? default : transform.parent.GetComponentInParent<T>();
}

public class Transform : Component
{
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.Euler(0, 0, 0);
    internal readonly List<Transform> children = new();

    public Transform parent { get; private set; }
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 up => rotation * Vector3.up;
    public Transform GetChild(int index) => children[index];

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
        set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
    }

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public void SetParent(Transform p, bool worldPositionStays)
    {
        // worldPositionStays is ignored and localPosition is kept, so the world position moves as
        // Unity does with false; Unity with true keeps the world position.
        parent?.children.Remove(this);
        parent = p;
        p?.children.Add(this);
    }
}

public class MonoBehaviour : Component
{
    public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));
}

public class Renderer : Component
{
    public bool enabled = true;
    /// <summary>
    /// Bounds here have zero size, centred on the transform, unlike Unity, whose bounds enclose the
    /// mesh in world space.
    /// </summary>
    public Bounds bounds => new() { center = transform.position };
}

public class MeshRenderer : Renderer { }

public class Sprite : Object { }

public class ScriptableObject : Object { }

// The placeholder bundle lists asset names; each loads as a blank model.
public class AssetBundle : Object
{
    private string[] assets;

    public static AssetBundle LoadFromStream(System.IO.Stream stream) => new() { assets = new System.IO.StreamReader(stream).ReadToEnd().Split() };

    public T LoadAsset<T>(string name) where T : Object
    {
        GameObject model = assets.Contains(name) ? new(name) : null;
        model?.AddComponent<MeshRenderer>();
        return model as T;
    }
}

public class Collider : Component
{
    internal float Distance(Vector3 point) => Vector3.Dot(point - transform.position, transform.up);
}

public class Rigidbody : Component
{
    public Vector3 linearVelocity;

    public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

    internal void Step()
    {
        linearVelocity.y -= 9.81f * Time.fixedDeltaTime;
        transform.position += linearVelocity * Time.fixedDeltaTime;
        foreach (Collider c in Active<Collider>())
        {
            Vector3 n = c.transform.up;
            float depth = c.Distance(transform.position);
            if (depth < 0)
            {
                transform.position -= n * depth;
                linearVelocity -= n * Math.Min(0, Vector3.Dot(linearVelocity, n));
            }
        }
    }
}

public static class Physics
{
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
        SphereCast(origin, 0, direction, out hitInfo, maxDistance, layerMask);

    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = default;
        float nearest = float.MaxValue;
        foreach (Collider c in Component.Active<Collider>())
        {
            Vector3 n = c.transform.up;
            float distance = c.Distance(origin), closing = -Vector3.Dot(direction.normalized, n);
            float travel = Math.Max(0, distance - radius) / closing;
            if (distance >= 0 && closing > 0 && travel <= maxDistance && travel < nearest)
            {
                (nearest, hitInfo.normal) = (travel, n);
            }
        }
        return nearest <= maxDistance;
    }
}

public static class Engine
{
    internal static readonly List<(MonoBehaviour target, string method, float time)> invokes = new();
    private static readonly HashSet<Component> started = new();

    /// <summary>
    /// One call is one fixed step with no Update message, unlike Unity, which also sends Update
    /// every frame.
    /// </summary>
    public static void Frame()
    {
        Time.time += Time.fixedDeltaTime;
        MonoBehaviour[] live = Component.Active<MonoBehaviour>().ToArray();
        Array.ForEach(live.Where(started.Add).ToArray(), b => Send(b, "Start"));
        Array.ForEach(live, b => Send(b, "FixedUpdate"));
        Array.ForEach(Component.Active<Rigidbody>().ToArray(), b => b.Step());
        Array.ForEach(live, b => Send(b, "LateUpdate"));
        var due = invokes.Where(i => i.time <= Time.time).ToArray();
        invokes.RemoveAll(due.Contains);
        Array.ForEach(due, i => Send(i.target, i.method));
    }

    internal static void Send(Component target, string message) =>
        target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
}

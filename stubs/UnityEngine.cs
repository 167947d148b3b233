// A stand-in for the Unity engine, not the engine: only what the scripts use; colliders are boxes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 right => new Vector3(1, 0, 0);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
    public static Vector3 operator -(Vector3 a) => a * -1;
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public float magnitude => (float)Math.Sqrt(Dot(this, this));
    public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
}

public struct Quaternion
{
    public static Quaternion identity;
}

public struct Ray
{
    public Vector3 origin, direction;

    public Vector3 GetPoint(float distance) => origin + direction * distance;
}

public struct RaycastHit
{
}

public struct ContactPoint
{
    public Vector3 point;
}

public class Collision
{
    public GameObject gameObject;
    public ContactPoint[] contacts;
}

public enum ForceMode
{
    Impulse, Acceleration
}

public enum KeyCode
{
    W, A, D, Space, Escape, LeftArrow, RightArrow
}

public struct LayerMask
{
    public int value;

    public static implicit operator int(LayerMask mask) => mask.value;
}

public static class Mathf
{
    public static float Abs(float f) => Math.Abs(f);
    public static int FloorToInt(float f) => (int)Math.Floor(f);
}

public static class Random
{
    /// <summary>
    /// The generator is seeded with 0 until InitState is called, so runs repeat even without a
    /// seed. Unity instead seeds its generator differently at each start.
    /// </summary>
    private static System.Random _random = new System.Random(0);

    public static void InitState(int seed) => _random = new System.Random(seed);
    public static int Range(int min, int max) => _random.Next(min, max);
    /// <summary>
    /// Unity's float Range can return max, but this one never does, since NextDouble stays below 1.
    /// </summary>
    public static float Range(float min, float max) => min + (float)_random.NextDouble() * (max - min);
}

public static class Time
{
    public static float time { get; internal set; }
    /// <summary>
    /// The frame time is fixed at 0.02 s, the same step Physics.Step gets. Unity's deltaTime varies
    /// with the frame rate.
    /// </summary>
    public static float deltaTime => 0.02f;
}

public static class Input
{
    public static HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
    public static Vector3 mousePosition;
    internal static HashSet<KeyCode> LastHeldKeys = new HashSet<KeyCode>();

    public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);
    public static bool GetKeyDown(KeyCode key) => HeldKeys.Contains(key) && !LastHeldKeys.Contains(key);

    /// <summary>
    /// This ignores axisName and jumps straight to -1, 0 or 1 from A/D or the arrow keys. Unity's
    /// named axes ramp up and back over time.
    /// </summary>
    public static float GetAxis(string axisName) => (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1 : 0);
}

public static class Cursor
{
    public static bool visible = true;
}

public static class Application
{
    public static bool QuitRequested;

    public static void Quit() => QuitRequested = true;
}

public class Object
{
    public string name;

    /// <summary>
    /// Unlike Unity, the copy is always made active, even when the prefab is inactive. Its
    /// components are shallow clones whose references still point at the original's objects, where
    /// Unity remaps them to the copies.
    /// </summary>
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
    {
        var component = original as Component;
        var copy = (component?.gameObject ?? original as GameObject).Copy(parent);
        copy.SetActive(true);
        copy.transform.position = position;
        return (T)(component == null ? copy : (Object)copy.components[component.gameObject.components.IndexOf(component)]);
    }

    public static T FindObjectOfType<T>() where T : Component => FindObjectsOfType<T>().FirstOrDefault();

    public static T[] FindObjectsOfType<T>() where T : Component => SceneManager.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
}

public class GameObject : Object
{
    public string tag = "Untagged";
    public int layer;
    internal List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        AddComponent<Transform>();
        SceneManager.Objects.Add(this);
    }

    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public Transform transform => (Transform)components[0];

    public void SetActive(bool value) => activeSelf = value;
    public bool CompareTag(string tag) => this.tag == tag;
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    internal GameObject Copy(Transform parent)
    {
        var copy = new GameObject(name) { tag = tag, layer = layer, activeSelf = activeSelf };
        copy.transform.SetParent(parent);
        copy.transform.localPosition = transform.localPosition;
        copy.components.AddRange(components.Skip(1).Select(c => c.Copy(copy)));
        foreach (var child in transform.children)
        {
            child.gameObject.Copy(copy.transform);
        }
        return copy;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal Component Copy(GameObject owner)
    {
        var copy = (Component)MemberwiseClone();
        copy.gameObject = owner;
        return copy;
    }
}

public class MonoBehaviour : Component
{
}

public class Transform : Component
{
    public Vector3 localPosition;
    internal List<Transform> children = new List<Transform>();

    public Transform parent { get; private set; }
    public int childCount => children.Count;
    public Vector3 up => Vector3.up;

    public Vector3 position
    {
        // Only the parents' positions add up here. Unity would also apply their rotation and
        // scale.
        get => parent == null ? localPosition : parent.position + localPosition;
        set => localPosition = parent == null ? value : value - parent.position;
    }

    public Transform GetChild(int index) => children[index];

    // The local position stays.
    public void SetParent(Transform newParent)
    {
        // Unity's one-argument SetParent keeps the world position instead.
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }
}

public class RectTransform : Transform
{
}

public abstract class Collider : Component
{
    internal abstract Vector3 Size { get; }
}

public class BoxCollider : Collider
{
    public Vector3 size = new Vector3(1, 1, 1);

    internal override Vector3 Size => size;
}

public class CapsuleCollider : Collider
{
    public float radius = 0.5f;
    public float height = 2;

    internal override Vector3 Size => new Vector3(2 * radius, height, 2 * radius);
}

public class Rigidbody : Component
{
    public Vector3 velocity;
    public bool isKinematic;
    public float sleepThreshold;
    internal Vector3 Acceleration;
    internal HashSet<Collider> Touching = new HashSet<Collider>();

    /// <summary>
    /// This does nothing, while in Unity it wakes a sleeping body.
    /// </summary>
    public void WakeUp()
    {
    }

    public void MovePosition(Vector3 position) => transform.position = position;
    public void AddForce(float x, float y, float z, ForceMode mode) => AddForce(new Vector3(x, y, z), mode);

    // Acceleration acts over the next physics step.
    public void AddForce(Vector3 force, ForceMode mode)
    {
        velocity += mode == ForceMode.Impulse ? force : Vector3.zero;
        Acceleration += mode == ForceMode.Acceleration ? force : Vector3.zero;
    }
}

public static class Physics
{
    private const float ContactOffset = 0.01f;

    // Hits what the sphere moves into, not what it starts inside (as in Unity) or only grazes.
    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
    {
        hitInfo = new RaycastHit();
        var reach = radius - ContactOffset / 2;
        var colliders = Object.FindObjectsOfType<Collider>().Where(c => Distance(origin, c) >= reach).ToArray();
        return Enumerable.Range(0, 101).Any(i => colliders.Any(c => Distance(origin + direction * ((maxDistance + ContactOffset) * i / 100), c) < reach));
    }

    public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
    {
        var found = Object.FindObjectsOfType<Collider>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0 && Distance(position, c) <= radius).Take(results.Length).ToArray();
        found.CopyTo(results, 0);
        return found.Length;
    }

    public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
    {
        distance = Overlap(colliderA, positionA, colliderB, positionB, out direction);
        return distance > 0;
    }

    internal static void Step(float step)
    {
        var colliders = Object.FindObjectsOfType<Collider>();
        foreach (var body in Object.FindObjectsOfType<Rigidbody>().Where(b => !b.isKinematic))
        {
            var own = body.GetComponent<Collider>();
            var touching = new HashSet<Collider>();
            body.velocity += (new Vector3(0, -9.81f, 0) + body.Acceleration) * step;
            body.Acceleration = Vector3.zero;
            body.transform.position += body.velocity * step;
            foreach (var other in colliders.Except(new[] { own }))
            {
                var depth = Overlap(own, body.transform.position, other, other.transform.position, out var normal);
                if (depth > 0)
                {
                    body.transform.position += normal * depth;
                    body.velocity -= normal * Math.Min(0, Vector3.Dot(body.velocity, normal));
                }
                if (depth > -ContactOffset)
                {
                    touching.Add(other);
                }
            }
            var entered = touching.Except(body.Touching).ToArray();
            body.Touching = touching;
            foreach (var other in entered)
            {
                var contact = new ContactPoint { point = Nearest(body.transform.position, other) };
                foreach (var behaviour in body.gameObject.components.OfType<MonoBehaviour>().ToArray())
                {
                    Engine.Send(behaviour, "OnCollisionEnter", new Collision { gameObject = other.gameObject, contacts = new[] { contact } });
                }
            }
        }
    }

    // The least overlap of the boxes over the axes, negative when apart, and the way out for the first.
    private static float Overlap(Collider colliderA, Vector3 positionA, Collider colliderB, Vector3 positionB, out Vector3 direction)
    {
        var least = float.MaxValue;
        direction = Vector3.zero;
        foreach (var axis in new[] { Vector3.right, Vector3.up, new Vector3(0, 0, 1) })
        {
            var gap = Vector3.Dot(positionA - positionB, axis);
            var overlap = Vector3.Dot(colliderA.Size + colliderB.Size, axis) / 2 - Math.Abs(gap);
            if (overlap < least)
            {
                least = overlap;
                direction = axis * (gap < 0 ? -1 : 1);
            }
        }
        return least;
    }

    private static Vector3 Nearest(Vector3 point, Collider collider)
    {
        var low = collider.transform.position - collider.Size * 0.5f;
        var high = low + collider.Size;
        return new Vector3(Math.Clamp(point.x, low.x, high.x), Math.Clamp(point.y, low.y, high.y), Math.Clamp(point.z, low.z, high.z));
    }

    private static float Distance(Vector3 point, Collider collider) => (point - Nearest(point, collider)).magnitude;
}

public class Camera : Component
{
    public int pixelWidth = 1920;
    public int pixelHeight = 1080;

    public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.CompareTag("MainCamera"));

    // Perspective, looking along +z, with a field of view of 60 degrees from bottom to top.
    public Ray ScreenPointToRay(Vector3 pos)
    {
        var scale = (float)Math.Tan(Math.PI / 6) * 2 / pixelHeight;
        var direction = new Vector3((pos.x - pixelWidth / 2f) * scale, (pos.y - pixelHeight / 2f) * scale, 1);
        return new Ray { origin = transform.position, direction = direction * (1 / direction.magnitude) };
    }
}

public class ParticleSystem : Component
{
    public bool isPlaying;

    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
}

public class AudioSource : Component
{
    public float pitch = 1;
    public bool isPlaying;

    public void Play() => isPlaying = true;
}

// The host calls Frame once a frame.
public static class Engine
{
    private static readonly HashSet<MonoBehaviour> Started = new HashSet<MonoBehaviour>();
    private static int _frames;

    public static void Frame()
    {
        SendAll("Start", Started.Add);
        // FixedUpdate and the physics step run exactly once per frame here, where Unity may run
        // them zero or more times.
        SendAll("FixedUpdate", b => true);
        Physics.Step(Time.deltaTime);
        SendAll("Update", b => true);
        Input.LastHeldKeys = new HashSet<KeyCode>(Input.HeldKeys);
        Time.time = ++_frames * Time.deltaTime;
    }

    internal static void Send(MonoBehaviour behaviour, string message, params object[] arguments)
    {
        var method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // A handler declared without parameters still gets the Collision argument and throws here.
        // Unity calls OnCollisionEnter whether or not it takes the parameter.
        method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, arguments, null);
    }

    private static void SendAll(string message, Func<MonoBehaviour, bool> chosen)
    {
        foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.gameObject.activeInHierarchy && chosen(b)))
        {
            Send(behaviour, message);
        }
    }
}

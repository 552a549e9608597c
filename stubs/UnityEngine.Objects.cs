// Stand-in for the engine's objects, components and services (UnityEngine), not the engine itself.
// It holds the members that src/ calls and the host's part that the example and the tests use to do
// the engine's work: AddComponent and Instantiate send Awake and OnEnable, setting enabled sends
// OnDisable or OnEnable, and SendMessage calls a method by name, as the engine does. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public abstract class PropertyAttribute : Attribute { }
    /// <summary>
    /// These attributes keep none of their arguments, while Unity's Header, Tooltip and Range
    /// attributes store them for the Inspector.
    /// </summary>
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public class SpaceAttribute : PropertyAttribute { }
    public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public class ColorUsageAttribute : PropertyAttribute { public ColorUsageAttribute(bool showAlpha, bool hdr) { } }
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
    }

    /// <summary>Host's part: the host advances the clock, as the engine does between frames.</summary>
    public static class Time
    {
        public static float realtimeSinceStartup { get; set; }
    }

    /// <summary>Host's part: the host says whether it is in play mode.</summary>
    public static class Application
    {
        public static bool isPlaying { get; set; }
    }

    public class Object
    {
        bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? (object)a == b : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>A copy of the object under parent, with copies of its components, which then get Awake and OnEnable.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            // Only the components are copied, each as a shallow memberwise copy that shares
            // reference fields with the original, and the children are left behind; Unity clones
            // the whole hierarchy and remaps references inside it.
            var copy = new GameObject { name = original.name + "(Clone)", layer = original.layer };
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            copy.transform.localScale = original.transform.localScale;
            copy.transform.SetParent(parent);
            foreach (var component in original.components)
                if (!(component is Transform))
                    copy.Attach(component.CopyTo(copy));
            return copy;
        }

        public static void DestroyImmediate(Object obj)
        {
            // No OnDisable or OnDestroy is sent and the children stay alive, while Unity sends
            // both and destroys the children; destroyed components also stay in the list, so
            // GetComponent can still return one, though it compares equal to null.
            if (obj is GameObject go)
            {
                go.transform.SetParent(null);
                foreach (var component in go.components)
                    component.destroyed = true;
            }
            obj.destroyed = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject()
        {
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; }
        public SceneManagement.Scene scene => default;
        /// <summary>
        /// Always true, and scene is always a default value, so an object can't be deactivated here
        /// as it can in Unity.
        /// </summary>
        public bool activeInHierarchy => true;
        public int layer { get; set; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Attach(component);
            return component;
        }

        internal void Attach(Component component)
        {
            components.Add(component);
            component.Send("Awake");
            if (component is Behaviour behaviour && behaviour.enabled)
                component.Send("OnEnable");
        }

        public T GetComponent<T>() where T : Component => components.Find(c => c is T) as T;

        /// <summary>Calls the method of that name, of any access and declared in any base class, on each component.</summary>
        public void SendMessage(string methodName)
        {
            // A name that no component declares is skipped silently, whereas Unity's SendMessage,
            // with its default RequireReceiver option, logs an error.
            foreach (var component in components.ToArray())
                component.Send(methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal Component CopyTo(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }

        internal void Send(string methodName)
        {
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                Send(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour { }

    /// <summary>World values only: a child does not follow its parent.</summary>
    public class Transform : Component
    {
        readonly List<Transform> children = new List<Transform>();
        Transform parent;

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => children.Count;

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Transform GetChild(int index) => children[index];

        internal void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Scale(p, localScale);
        public Vector3 InverseTransformPoint(Vector3 p) => Scale(Quaternion.Inverse(rotation) * (p - position), Inverse(localScale));
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 Inverse(Vector3 s) => new Vector3(1 / s.x, 1 / s.y, 1 / s.z);
    }

    public struct LayerMask
    {
        int mask;

        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int m) => new LayerMask { mask = m };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
    }

    /// <summary>Host's part: an axis-aligned box, about its object's position, that a ray can hit.</summary>
    public class BoxCollider : Component
    {
        internal static readonly List<BoxCollider> all = new List<BoxCollider>();

        public Vector3 center;
        public Vector3 size = Vector3.one;

        public BoxCollider() => all.Add(this);
    }

    public static class Physics
    {
        /// <summary>The nearest box on the given layers that the ray enters within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float nearest = maxDistance;
            bool found = false;
            direction = direction.normalized;
            float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
            foreach (var box in BoxCollider.all)
            {
                if (!box || (layerMask & (1 << box.gameObject.layer)) == 0)
                    continue;
                // The box is placed by its object's position alone, ignoring rotation and
                // localScale, unlike Unity's BoxCollider, which follows its transform.
                Vector3 c = box.transform.position + box.center;
                float[] lo = { c.x - box.size.x / 2, c.y - box.size.y / 2, c.z - box.size.z / 2 };
                float[] hi = { c.x + box.size.x / 2, c.y + box.size.y / 2, c.z + box.size.z / 2 };
                float enter = 0, exit = float.MaxValue;
                int axis = -1;
                for (int i = 0; i < 3 && enter <= exit; i++)
                {
                    if (Math.Abs(d[i]) < 1e-8f)
                    {
                        if (o[i] < lo[i] || o[i] > hi[i]) enter = float.MaxValue;
                        continue;
                    }
                    float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                    if (Math.Min(t1, t2) > enter) { enter = Math.Min(t1, t2); axis = i; }
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (axis < 0 || enter > exit || enter > nearest)
                    continue;
                var normal = new float[3];
                normal[axis] = -Math.Sign(d[axis]);
                nearest = enter;
                found = true;
                hitInfo = new RaycastHit { point = origin + direction * enter, normal = new Vector3(normal[0], normal[1], normal[2]) };
            }
            return found;
        }
    }

    /// <summary>A force changes the velocity as a continuous force does over one fixed time step.</summary>
    public class Rigidbody : Component
    {
        const float fixedDeltaTime = 0.02f;

        public float mass = 1;
        public Vector3 velocity;

        /// <summary>
        /// The velocity changes at once by force / mass * 0.02, so a force of 5 on mass 1 adds 0.1;
        /// Unity stores the force and applies it at the next physics step, whose length is
        /// configurable.
        /// </summary>
        public void AddForce(Vector3 force) => velocity += force / mass * fixedDeltaTime;
    }

    public class EdgeCollider2D : Behaviour
    {
        public Vector2[] points;
    }

    public class LineRenderer : Component
    {
        Vector3[] positions = new Vector3[0];

        public bool loop;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    /// <summary>A perspective camera; the host sets current, as the engine does while it draws.</summary>
    public class Camera : Behaviour
    {
        public static Camera current { get; set; }

        public float fieldOfView = 60;
        public int pixelWidth = 800, pixelHeight = 600;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = 1 / MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            float aspect = (float)pixelWidth / pixelHeight;
            return new Vector3((p.x * f / aspect / p.z + 1) / 2 * pixelWidth, (p.y * f / p.z + 1) / 2 * pixelHeight, p.z);
        }
    }

    /// <summary>A renderer is not rebuilt, so this draws nothing.</summary>
    public static class Gizmos
    {
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>One cubic Hermite span between two keys; held at the end values outside them.</summary>
    public class AnimationCurve
    {
        float time0, value0, time1, value1, tangent0, tangent1;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve { time0 = timeStart, value0 = valueStart, time1 = timeEnd, value1 = valueEnd, tangent0 = slope, tangent1 = slope };
        }

        /// <summary>Host's part: a curve with flat ends, as a scene may hold.</summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { time0 = timeStart, value0 = valueStart, time1 = timeEnd, value1 = valueEnd };

        public float Evaluate(float time)
        {
            float span = time1 - time0;
            float s = Mathf.Clamp01((time - time0) / span), s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * value0 + (s3 - 2 * s2 + s) * span * tangent0
                + (-2 * s3 + 3 * s2) * value1 + (s3 - s2) * span * tangent1;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name => null;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (var listener in listeners.ToArray())
                listener(arg0);
        }
    }
}

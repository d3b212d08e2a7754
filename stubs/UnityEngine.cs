// Stand-in for the Unity engine: a plain replacement of the members that the plug-in and the example
// host call. Objects live in one scene, read as false once destroyed, and a fixed step calls the
// components' Start, FixedUpdate and Update. Prefabs are assets outside the scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        private bool destroyed;

        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;

        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Instantiate(original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// Copies the object with its children and components into the scene. References between the
        /// copied parts point at the copies, as in the engine; then each copied component's Awake runs.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, copies);
            copy.name = original.name + "(Clone)";
            foreach (Component component in copies.Values.OfType<Component>())
            {
                for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object value && copies.TryGetValue(value, out Object mapped))
                        {
                            field.SetValue(component, mapped);
                        }
                    }
                }
            }
            copy.transform.parent = null;
            foreach (Component component in copies.Values.OfType<Component>().ToArray())
            {
                component.Call("Awake");
            }
            return copy;
        }

        private static GameObject Copy(GameObject original, Dictionary<Object, Object> copies)
        {
            GameObject copy = (GameObject)original.MemberwiseClone();
            copies[original] = copy;
            GameObject.scene.Add(copy);
            copy.components = original.components.Select(component =>
            {
                Component componentCopy = (Component)component.MemberwiseClone();
                componentCopy.gameObject = copy;
                componentCopy.started = false;
                copies[component] = componentCopy;
                return componentCopy;
            }).ToList();
            copy.transform.children = original.transform.children.Select(child => Copy(child.gameObject, copies).transform).ToList();
            return copy;
        }

        /// <summary>
        /// Destroys at once: the components hear OnDestroy, then the object and its children leave the
        /// scene and read as false.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unity's Destroy only marks the object and removes it at the end of the current
            // frame. Here the components get OnDestroy and the object reads as false before
            // Destroy returns.
            if (!obj)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                foreach (Component component in gameObject.components)
                {
                    component.Call("OnDestroy");
                    component.destroyed = true;
                }
                foreach (Transform child in gameObject.transform.children.ToArray())
                {
                    Destroy(child.gameObject);
                }
                gameObject.transform.parent = null;
                GameObject.scene.Remove(gameObject);
            }
            obj.destroyed = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return GameObject.scene.SelectMany(gameObject => gameObject.GetComponents<T>()).Where(component => component).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            this.AddComponent<Transform>();
            scene.Add(this);
        }

        public Transform transform => (Transform)this.components[0];

        public T AddComponent<T>() where T : Component => (T)this.AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            this.components.Add(component);
            component.Call("Awake");
            return component;
        }

        public T GetComponent<T>() => this.components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => this.components.OfType<T>().ToArray();

        /// <summary>
        /// Takes the object and its children out of the scene, as an asset: prefabs are not stepped
        /// and not found.
        /// </summary>
        internal void MakeAsset()
        {
            scene.Remove(this);
            foreach (Transform child in this.transform.children)
            {
                child.gameObject.MakeAsset();
            }
        }
    }

    public class Component : Object
    {
        internal bool started;

        public GameObject gameObject { get; internal set; }

        public Transform transform => this.gameObject.transform;

        public T GetComponent<T>() => this.gameObject.GetComponent<T>();

        /// <summary>
        /// Calls one of the engine's messages (Awake, Start, FixedUpdate, Update, OnDestroy) where
        /// the component's class declares it.
        /// </summary>
        internal void Call(string message)
        {
            this.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Animator : Component
    {
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        public Quaternion rotation = Quaternion.identity;

        public Vector3 position
        {
            // World position is the parent's position plus localPosition only. Unity also applies
            // the parent's rotation and scale to localPosition, so the two differ under a rotated
            // or scaled parent.
            get => this.parentTransform ? this.parentTransform.position + this.localPosition : this.localPosition;
            set => this.localPosition = this.parentTransform ? value - this.parentTransform.position : value;
        }

        /// <summary>
        /// Setting the parent keeps the world position.
        /// </summary>
        public Transform parent
        {
            get => this.parentTransform;
            set
            {
                Vector3 worldPosition = this.position;
                this.parentTransform?.children.Remove(this);
                this.parentTransform = value;
                value?.children.Add(this);
                this.position = worldPosition;
            }
        }

        public Vector3 forward
        {
            // Only a setter is given. In Unity, forward can also be read, and it is derived from
            // the rotation.
            set => this.rotation = Quaternion.LookRotation(value);
        }

        /// <summary>
        /// Only direct children are matched by exact name. Unity's Transform.Find also takes a
        /// slash-separated path to reach deeper descendants.
        /// </summary>
        public Transform Find(string name) => this.children.FirstOrDefault(child => child.gameObject.name == name);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Sprite : Object
    {
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out Object asset) ? asset as T : null;

        /// <summary>
        /// Where the game's stand-in puts its prefabs, so that they load by path.
        /// </summary>
        internal static void Add(string path, GameObject prefab)
        {
            prefab.MakeAsset();
            assets[path] = prefab;
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    /// <summary>
    /// The engine's player loop, which the example host runs: one fixed step of game time.
    /// </summary>
    public static class EngineLoop
    {
        public static void FixedStep()
        {
            // Unity runs FixedUpdate on its own fixed clock and Update once per rendered frame, so
            // their counts can differ. Here every step runs exactly one of each.
            foreach (string message in new[] { "Start", "FixedUpdate", "Update" })
            {
                foreach (Component component in GameObject.scene.SelectMany(gameObject => gameObject.components).ToArray())
                {
                    // Start comes once, before the first FixedUpdate and Update of the component.
                    if (component && component.started == (message != "Start"))
                    {
                        component.started = true;
                        component.Call(message);
                    }
                }
            }
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);

        public float magnitude => (float)Math.Sqrt(this.x * this.x + this.y * this.y + this.z * this.z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 operator *(float d, Vector3 a) => a * d;

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>
        /// The shortest turn that takes the forward axis (0, 0, 1) onto the given direction.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward * (1f / forward.magnitude);
            float w = 1f + f.z;
            float length = (float)Math.Sqrt(f.x * f.x + f.y * f.y + w * w);
            return length < 1e-5f ? new Quaternion(0f, 1f, 0f, 0f) : new Quaternion(-f.y / length, f.x / length, 0f, w / length);
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }
}

namespace UnityEngine.Networking
{
    /// <summary>
    /// The engine's networking namespace, which the plug-in imports; this host plays one local player
    /// who has authority over everything.
    /// </summary>
    public static class NetworkServer
    {
        /// <summary>
        /// Always true here. In Unity this reads false unless a server has been started.
        /// </summary>
        public static bool active => true;
    }
}

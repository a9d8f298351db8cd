// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking): a plain version of the
// engine types that the plug-in calls, with a fixed-time clock that the host steps. Not the engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        private bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.destroyed;
        }

        public static void Destroy(Object obj)
        {
            // This stub marks the object destroyed at once. Unity destroys it only after the
            // current update loop.
            obj.destroyed = true;
        }

        // A copy of a GameObject holds fresh components of the same types, each woken as when added.
        public static Object Instantiate(Object original)
        {
            // Passing a component rather than a GameObject throws an InvalidCastException here.
            // Unity clones the component's whole object and returns the copied component.
            GameObject source = (GameObject)original;
            GameObject copy = new GameObject(source.name + "(Clone)");
            copy.transform.position = source.transform.position;

            foreach (Component component in source.components.Where(c => !(c is Transform)))
            {
                copy.AddComponent(component.GetType());
            }

            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf { get; private set; } = true;

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // As the engine does, a component added to an object in the scene (not to an asset) is woken at once.
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);

            if (!isAsset)
            {
                type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            }

            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            // The stub only records the flag. It does not enable or disable components, and it
            // does not call OnEnable or OnDisable as Unity does.
            activeSelf = value;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        // The stand-in has no hierarchy: an object is its own parent and child.
        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }

        // No rotation or scale in the stand-in: a local point is offset by the position.
        public Vector3 TransformPoint(Vector3 point)
        {
            return position + point;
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

        public float sqrMagnitude
        {
            get { return x * x + y * y + z * z; }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
        }
    }

    public static class Mathf
    {
        public static float Sqrt(float f)
        {
            return (float)Math.Sqrt(f);
        }
    }

    // The fixed-time clock: the host steps it by fixedDeltaTime between fixed updates.
    public static class Time
    {
        /// <summary>
        /// Unity's fixedTime has no setter. Here the host sets it directly to step the clock.
        /// </summary>
        public static float fixedTime { get; set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;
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
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }
    }

    public static class ColorUtility
    {
        // Reads #RRGGBB or #RRGGBBAA; anything else is false.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default(Color);
            // This stub returns false for the short #RGB and #RGBA forms and for colour names such
            // as red. Unity's TryParseHtmlString reads all of these.
            string hex = htmlString.StartsWith("#") ? htmlString.Substring(1) : "";

            if ((hex.Length != 6 && hex.Length != 8) || !hex.All(Uri.IsHexDigit))
            {
                return false;
            }

            uint rgba = uint.Parse(hex.Length == 6 ? hex + "FF" : hex, NumberStyles.HexNumber);
            color = new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
            return true;
        }
    }

    public class Sprite : Object
    {
    }

    public class Renderer : Component
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; }

        public Sprite sprite { get; set; }
    }

    // The game's resources: the ping indicator prefab, and blank placeholder sprites for its icons.
    public static class Resources
    {
        public static Object Load(string path)
        {
            if (path == "Prefabs/PingIndicator")
            {
                GameObject prefab = new GameObject("PingIndicator") { isAsset = true };
                prefab.AddComponent<RoR2.UI.PingIndicator>();
                return prefab;
            }

            return path.StartsWith("Textures/MiscIcons/") ? new Sprite { name = Path.GetFileName(path) } : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path);
        }
    }
}

namespace UnityEngine.Networking
{
    public class NetworkIdentity : Behaviour
    {
    }
}

// Stand-in for the Unity engine: the members the plug-in calls, in their plainest working form.
// The host (a run or a test) drives the frame with SendMessage and builds the scene in code.
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name = "";
        private bool destroyed;

        // A destroyed or null Object converts to false, as in Unity.
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        /// <summary>
        /// Destroy takes effect at once in this stub, while Unity holds the actual destruction
        /// until after the current frame's Update loop.
        /// </summary>
        public static void Destroy(Object o)
        {
            o.destroyed = true;
            if (o is GameObject gameObject)
                gameObject.components.ForEach(c => c.destroyed = true);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public Transform transform => GetComponent<Transform>();

        public GameObject(string name = "")
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Adds the component and calls its Awake; a RectTransform takes the place of the Transform.
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            if (component is Transform)
                components.RemoveAll(c => c is Transform);
            component.gameObject = this;
            components.Add(component);
            component.Call("Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        // The host's frame: "Start" or "Update" on each component that has it.
        public void SendMessage(string methodName) => components.ToList().ForEach(c => c.Call(methodName));
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>(bool includeInactive) where T : Component
        {
            for (Transform t = transform; t; t = t.parent)
                if (t.GetComponent<T>() is { } found)
                    return found;
            return null;
        }

        internal void Call(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, null);
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Transform parent;
        /// <summary>
        /// SetParent only sets the field here and leaves localPosition as it was, while Unity's
        /// SetParent by default changes localPosition to keep the world position.
        /// </summary>
        public void SetParent(Transform newParent) => parent = newParent;
    }

    public class RectTransform : Transform { }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => default;
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public record struct Rect(float x, float y, float width, float height);

    public class Canvas : Component
    {
        public Rect pixelRect;
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool isPlaying;
        public void Play() => isPlaying = true;
    }

    public class ScriptableObject : Object { }

    // The placeholder bundle format: a text file, one asset path a line.
    public class AssetBundle : Object
    {
        private string[] assetNames = [];

        public static AssetBundle LoadFromFile(string path) =>
            new() { assetNames = File.ReadAllLines(path).Where(l => l.Trim() != "").ToArray() };

        public string[] GetAllAssetNames() => assetNames;

        public T LoadAsset<T>(string name) where T : Object =>
            assetNames.Any(a => Path.GetFileNameWithoutExtension(a) == name) ? Activator.CreateInstance<T>() : null;
    }

    public class Debug
    {
        public static void LogError(object message) => Console.WriteLine(message);
    }

    public enum KeyCode { L = 108 }

    public static class Input
    {
        // The keys the host presses for this frame.
        public static readonly HashSet<KeyCode> keysDown = new();
        /// <summary>
        /// A key stays down until the host clears the set, while Unity's GetKeyDown is true only in
        /// the frame the key was pressed.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent(Type requiredComponent) : Attribute
    {
        public Type requiredComponent = requiredComponent;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}

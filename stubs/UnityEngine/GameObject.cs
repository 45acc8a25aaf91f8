// Stand-in for the Unity engine: game objects and their components, kept in a scene list in memory.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5,
    }

    public enum SendMessageOptions
    {
        DontRequireReceiver = 1,
    }

    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// This stub takes only a GameObject, and any other Object fails the cast, whereas Unity
        /// also clones a component by copying its whole game object and returning the copied
        /// component.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            GameObject gameobject = (GameObject)original;
            GameObject copy = gameobject.Copy(gameobject.name + "(Clone)", null);
            copy.transform.position = gameobject.transform.position;
            copy.transform.rotation = gameobject.transform.rotation;
            return copy;
        }

        // Unity waits for the end of the frame; here the object leaves the scene at once.
        public static void Destroy(Object obj)
        {
            DestroyImmediate(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            GameObject gameobject = (GameObject)obj;
            gameobject.transform.parent = null;
            gameobject.RemoveFromScene();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so a reference to an object inside the copied
        /// hierarchy still points at the original, whereas Unity points such references at the
        /// clones.
        /// </summary>
        internal void CopyTo(GameObject gameobject)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = gameobject;
            gameobject.components_.Add(copy);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public sealed class GameObject : Object
    {
        // The scene: every game object made and not yet destroyed.
        internal static readonly List<GameObject> scene_ = new List<GameObject>();

        internal readonly List<Component> components_ = new List<Component>();
        private bool active_ = true;

        public GameObject(string name)
        {
            this.name = name;
            tag = "Untagged";
            AddComponent<Transform>();
            scene_.Add(this);
        }

        public string tag { get; set; }

        public Transform transform
        {
            get { return (Transform)components_[0]; }
        }

        public bool activeSelf
        {
            get { return active_; }
        }

        public Collider collider
        {
            get { return GetComponent<Collider>(); }
        }

        public Collider2D collider2D
        {
            get { return GetComponent<Collider2D>(); }
        }

        /// <summary>
        /// Unity calls OnEnable or OnDisable on the behaviours when this changes, but this stub
        /// only stores the flag.
        /// </summary>
        public void SetActive(bool value)
        {
            active_ = value;
        }

        /// <summary>
        /// Unity calls Awake and OnEnable on a new MonoBehaviour, but here the component is only
        /// constructed and listed.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components_.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components_)
            {
                if (component is T) { return (T)component; }
            }
            return null;
        }

        // Calls the method of that name on each MonoBehaviour, with the value when it takes one.
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            // The options argument is ignored, so a missing receiver passes silently even where
            // Unity would log an error.
            foreach (Component component in components_.ToArray())
            {
                MethodInfo method = component is MonoBehaviour ? component.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) : null;
                if (method == null) { continue; }
                method.Invoke(component, method.GetParameters().Length == 0 ? null : new object[] { value });
            }
        }

        // Named after its type, with the collider that Unity gives it.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject gameobject = new GameObject(type.ToString());
            switch (type)
            {
                case PrimitiveType.Sphere: gameobject.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: gameobject.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: gameobject.AddComponent<BoxCollider>(); break;
                default: gameobject.AddComponent<MeshCollider>(); break;
            }
            return gameobject;
        }

        // By name, or by a path of names ("/" first: from a root); active objects only.
        public static GameObject Find(string name)
        {
            foreach (GameObject gameobject in scene_)
            {
                if (gameobject.IsActive() && gameobject.transform.HasPath(name)) { return gameobject; }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            GameObject[] found = FindGameObjectsWithTag(tag);
            return found.Length == 0 ? null : found[0];
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return scene_.FindAll(gameobject => gameobject.IsActive() && gameobject.tag == tag).ToArray();
        }

        internal GameObject Copy(string name, Transform parent)
        {
            GameObject copy = new GameObject(name);
            copy.tag = tag;
            copy.active_ = active_;
            copy.transform.CopyFrom(transform, parent);
            for (int n = 1; n < components_.Count; ++n) { components_[n].CopyTo(copy); }
            for (int n = 0; n < transform.childCount; ++n)
            {
                GameObject child = transform.GetChild(n).gameObject;
                child.Copy(child.name, copy.transform);
            }
            return copy;
        }

        internal void RemoveFromScene()
        {
            scene_.Remove(this);
            for (int n = 0; n < transform.childCount; ++n) { transform.GetChild(n).gameObject.RemoveFromScene(); }
        }

        internal bool IsActive()
        {
            Transform parent = transform.parent;
            return active_ && (parent == null || parent.gameObject.IsActive());
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2.0f;
    }

    public class MeshCollider : Collider
    {
    }

    public class Collider2D : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 center { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    public static class Physics2D
    {
        // The first enabled 2D collider of an active object whose box holds the point.
        public static Collider2D OverlapPoint(Vector2 point)
        {
            foreach (GameObject gameobject in GameObject.scene_)
            {
                BoxCollider2D box = gameobject.GetComponent<BoxCollider2D>();
                if (box == null || !box.enabled || !gameobject.IsActive()) { continue; }
                Transform transform = gameobject.transform;
                Vector2 scale = transform.lossyScale;
                Vector2 center = (Vector2)transform.position + Vector2.Scale(box.center, scale);
                Vector2 half = Vector2.Scale(box.size, scale) / 2.0f;
                // The box is tested along the world axes without the transform's rotation, whereas
                // Unity rotates the box with its transform.
                if (System.Math.Abs(point.x - center.x) <= System.Math.Abs(half.x) && System.Math.Abs(point.y - center.y) <= System.Math.Abs(half.y)) { return box; }
            }
            return null;
        }
    }
}

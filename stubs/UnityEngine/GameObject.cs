// Stand-in for the Unity engine: GameObject, a named holder of components in the scene. Written from the project's callers; not Unity's code.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal static readonly List<GameObject> SceneObjects = new List<GameObject>();

        readonly List<Component> mComponents = new List<Component>();
        bool mActiveSelf = true;

        // A prefab loaded by Resources: it is not in the scene and gets no messages.
        internal bool IsAsset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        GameObject(string name, bool isAsset)
        {
            this.name = name;
            IsAsset = isAsset;
            if (!isAsset)
            {
                SceneObjects.Add(this);
            }
            AddComponent(typeof(Transform));
        }

        internal static GameObject CreateAsset(string name)
        {
            return new GameObject(name, true);
        }

        public Transform transform { get; private set; }

        public int layer { get; set; }

        public bool activeSelf
        {
            get { return mActiveSelf; }
        }

        internal bool activeInHierarchy
        {
            get
            {
                if (!mActiveSelf || IsAsset || IsDestroyed)
                {
                    return false;
                }
                var parent = transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        internal IEnumerable<Component> Components
        {
            get { return mComponents.ToArray(); }
        }

        /// <summary>
        /// Unlike Unity, which sends OnEnable or OnDisable when an object's active state changes,
        /// this stub sends neither and only passes components to Engine.AwakeIfReady once the
        /// object is active in the hierarchy.
        /// </summary>
        public void SetActive(bool value)
        {
            mActiveSelf = value;
            if (activeInHierarchy)
            {
                // Components added while the object was inactive wake up now.
                AwakeAll();
            }
        }

        void AwakeAll()
        {
            foreach (var component in Components)
            {
                Engine.AwakeIfReady(component as MonoBehaviour);
            }
            foreach (var child in transform.Children.ToArray())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    child.gameObject.AwakeAll();
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.RequiredType) == null)
                {
                    AddComponent(required.RequiredType);
                }
            }

            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            Engine.AwakeIfReady(component as MonoBehaviour);
            return component;
        }

        void Attach(Component component)
        {
            component.mGameObject = this;
            mComponents.Add(component);
            if (component is Transform t)
            {
                transform = t;
            }
            component.OnAttached();
        }

        internal void Detach(Component component)
        {
            if (mComponents.Remove(component))
            {
                component.OnRemoved();
            }
        }

        public T GetComponent<T>()
        {
            foreach (var component in mComponents)
            {
                if (component is T found && !component.IsDestroyed)
                {
                    return found;
                }
            }
            return default(T);
        }

        internal Component GetComponent(Type type)
        {
            foreach (var component in mComponents)
            {
                if (type.IsInstanceOfType(component) && !component.IsDestroyed)
                {
                    return component;
                }
            }
            return null;
        }

        public static GameObject Find(string name)
        {
            foreach (var go in SceneObjects)
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>
        /// Unity also gives each primitive a collider and the primitive's mesh, but this stub adds
        /// only a MeshFilter and a MeshRenderer, with no collider and no mesh set here.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            return go;
        }

        // Copies this object with its components and children; each copy's fields are a shallow copy
        // of the original's, and the copy wakes up as a new scene object.
        internal GameObject Clone()
        {
            // A copy of a loaded prefab keeps the prefab's name here, whereas Unity's Instantiate
            // appends "(Clone)" to prefab copies as well.
            var copy = new GameObject(IsAsset ? name : name + "(Clone)");
            copy.layer = layer;
            copy.hideFlags = hideFlags;
            copy.mActiveSelf = mActiveSelf;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;

            var copies = new List<Component>();
            foreach (var component in mComponents)
            {
                if (component is Transform)
                {
                    continue;
                }
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                // Field values are copied as they stand, so a reference to another component or
                // object of the original still points at the original; Unity's Instantiate
                // redirects references within the copied hierarchy to the copies.
                CopyFields(component, clone);
                copy.Attach(clone);
                copies.Add(clone);
            }
            foreach (var child in transform.Children)
            {
                var childCopy = child.gameObject.Clone();
                childCopy.name = child.gameObject.name;
                childCopy.transform.SetParent(copy.transform, false);
            }
            foreach (var clone in copies)
            {
                Engine.AwakeIfReady(clone as MonoBehaviour);
            }
            return copy;
        }

        static void CopyFields(Component from, Component to)
        {
            for (var type = from.GetType(); type != typeof(Component) && type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.Name != "Awoken" && field.Name != "Started")
                    {
                        field.SetValue(to, field.GetValue(from));
                    }
                }
            }
        }
    }
}

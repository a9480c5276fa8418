// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour, RequireComponent and HideFlags. Written from the project's callers; not Unity's code.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject
        {
            get { return mGameObject; }
        }

        public Transform transform
        {
            get { return mGameObject.transform; }
        }

        public override string name
        {
            get { return mGameObject.name; }
            set { mGameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return mGameObject.GetComponent<T>();
        }

        // Called right after the component is attached to its GameObject, before Awake.
        internal virtual void OnAttached()
        {
        }

        // Called when the component or its GameObject is destroyed.
        internal virtual void OnRemoved()
        {
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken;
        internal bool Started;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type RequiredType;

        public RequireComponent(Type requiredComponent)
        {
            RequiredType = requiredComponent;
        }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
    }
}

// Stand-in for the Unity engine: Object, the base of every engine object. Written from the project's callers; not Unity's code.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string mName = "";

        internal bool IsDestroyed;

        public virtual string name
        {
            get { return mName; }
            set { mName = value; }
        }

        public HideFlags hideFlags { get; set; }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Engine.DestroyLater(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                Engine.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // No scene is ever loaded, so every object stays.
        }

        /// <summary>
        /// Unity's Instantiate can copy any Object, but this stub copies only GameObjects and
        /// throws NotSupportedException for anything else, such as a component or a material.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var go = original as GameObject;
            if (go == null)
            {
                throw new NotSupportedException("Instantiate copies GameObjects only");
            }
            return go.Clone() as T;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.IsDestroyed;
            bool yNull = (object)y == null || y.IsDestroyed;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return exists != null;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsDestroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }
    }
}

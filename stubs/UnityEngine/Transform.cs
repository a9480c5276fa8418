// Stand-in for the Unity engine: Transform, the position, rotation and scale of a GameObject in a hierarchy. Written from the project's callers; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        Transform mParent;

        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 localPosition { get; set; } = Vector3.zero;

        internal Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return mParent; }
            set { SetParent(value, true); }
        }

        internal void SetParent(Transform value, bool keepWorld)
        {
            var world = position;
            var worldRotation = rotation;
            if (mParent != null)
            {
                mParent.Children.Remove(this);
            }
            mParent = value;
            if (mParent != null)
            {
                mParent.Children.Add(this);
            }
            // Only position and rotation are restored; localScale stays as it was, whereas Unity
            // also adjusts it to keep the world scale.
            if (keepWorld)
            {
                position = world;
                rotation = worldRotation;
            }
        }

        Vector3 LossyScale
        {
            get
            {
                var s = localScale;
                return mParent == null ? s : Vector3.Scale(mParent.LossyScale, s);
            }
        }

        public Vector3 position
        {
            get
            {
                if (mParent == null)
                {
                    return localPosition;
                }
                // Scaling by the component-wise lossy scale matches Unity's matrix chain only when
                // no rotation sits between non-uniform scales.
                return mParent.position + mParent.rotation * Vector3.Scale(mParent.LossyScale, localPosition);
            }
            set
            {
                if (mParent == null)
                {
                    localPosition = value;
                    return;
                }
                var local = Quaternion.Inverse(mParent.rotation) * (value - mParent.position);
                var scale = mParent.LossyScale;
                localPosition = new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
            }
        }

        static float Divide(float value, float scale)
        {
            return scale == 0 ? 0 : value / scale;
        }

        public Quaternion rotation
        {
            get { return mParent == null ? localRotation : mParent.rotation * localRotation; }
            set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }

        public void Translate(float x, float y, float z)
        {
            position = position + rotation * new Vector3(x, y, z);
        }
    }
}

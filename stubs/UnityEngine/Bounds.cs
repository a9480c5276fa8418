// Stand-in for the Unity engine: the Bounds value type (stored only). Written from the project's callers; not Unity's code.
namespace UnityEngine
{
    public struct Bounds
    {
        internal Vector3 Center;
        internal Vector3 Size;

        public Bounds(Vector3 center, Vector3 size)
        {
            Center = center;
            Size = size;
        }

        public override string ToString()
        {
            return "Center: " + Center + ", Size: " + Size;
        }
    }
}

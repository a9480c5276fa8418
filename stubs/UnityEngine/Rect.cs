// Stand-in for the Unity engine: the Rect value type. Written from the project's callers; not Unity's code.
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        private float mX;
        private float mY;
        private float mWidth;
        private float mHeight;

        public Rect(float x, float y, float width, float height)
        {
            mX = x;
            mY = y;
            mWidth = width;
            mHeight = height;
        }

        public Rect(Vector2 position, Vector2 size)
        {
            mX = position.x;
            mY = position.y;
            mWidth = size.x;
            mHeight = size.y;
        }

        public Rect(Rect source)
        {
            mX = source.mX;
            mY = source.mY;
            mWidth = source.mWidth;
            mHeight = source.mHeight;
        }

        public float x
        {
            get { return mX; }
            set { mX = value; }
        }

        public float y
        {
            get { return mY; }
            set { mY = value; }
        }

        public float width
        {
            get { return mWidth; }
            set { mWidth = value; }
        }

        public float height
        {
            get { return mHeight; }
            set { mHeight = value; }
        }

        public Vector2 position
        {
            get { return new Vector2(mX, mY); }
            set { mX = value.x; mY = value.y; }
        }

        public Vector2 size
        {
            get { return new Vector2(mWidth, mHeight); }
            set { mWidth = value.x; mHeight = value.y; }
        }

        public Vector2 center
        {
            get { return new Vector2(mX + mWidth / 2f, mY + mHeight / 2f); }
            set { mX = value.x - mWidth / 2f; mY = value.y - mHeight / 2f; }
        }

        // The min/max setters move one edge and keep the opposite one, changing width/height.
        public float xMin
        {
            get { return mX; }
            set { float oldMax = xMax; mX = value; mWidth = oldMax - mX; }
        }

        public float yMin
        {
            get { return mY; }
            set { float oldMax = yMax; mY = value; mHeight = oldMax - mY; }
        }

        public float xMax
        {
            get { return mX + mWidth; }
            set { mWidth = value - mX; }
        }

        public float yMax
        {
            get { return mY + mHeight; }
            set { mHeight = value - mY; }
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        // With allowInverse, a negative width or height still spans the area between the two edges.
        public bool Contains(Vector3 point, bool allowInverse)
        {
            if (!allowInverse)
            {
                return Contains((Vector2)point);
            }
            bool inX = mWidth < 0f
                ? point.x <= xMin && point.x > xMax
                : point.x >= xMin && point.x < xMax;
            bool inY = mHeight < 0f
                ? point.y <= yMin && point.y > yMax
                : point.y >= yMin && point.y < yMax;
            return inX && inY;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", mX, mY, mWidth, mHeight);
        }
    }
}

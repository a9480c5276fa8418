// Stand-in for the Unity engine: Camera, an orthographic mapping between world units and screen pixels. Written from the project's callers; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // Live cameras in creation order.
        internal static readonly List<Camera> All = new List<Camera>();

        // Half the visible height in world units; the default makes 1 world unit = 1 pixel.
        public float orthographicSize { get; set; } = Screen.height / 2f;

        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, pixelWidth, pixelHeight); }
        }

        float PixelsPerUnit
        {
            get { return pixelHeight / (2f * orthographicSize); }
        }

        // Screen origin is the bottom-left corner; the camera's position is the screen centre; z is passed through.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            float scale = PixelsPerUnit;
            return new Vector3(
                (position.x - eye.x) * scale + pixelWidth / 2f,
                (position.y - eye.y) * scale + pixelHeight / 2f,
                position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            float scale = PixelsPerUnit;
            return new Vector3(
                (position.x - pixelWidth / 2f) / scale + eye.x,
                (position.y - pixelHeight / 2f) / scale + eye.y,
                position.z);
        }

        internal override void OnAttached()
        {
            All.Add(this);
        }

        internal override void OnRemoved()
        {
            All.Remove(this);
        }

        internal static void Reset()
        {
            All.Clear();
        }
    }
}

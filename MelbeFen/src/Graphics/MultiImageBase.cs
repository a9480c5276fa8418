using UnityEngine;


namespace MelbeFen.Graphics
{
    /// <summary>
    /// Base of an image made of Count frames of one size (a sprite sheet). Width, Height and Size
    /// are those of one frame. Center is the point of a frame, in pixels from its top-left corner,
    /// that sits on the object's position: (32, 32) in a 64x64 frame is the middle.
    /// </summary>
    public abstract class MultiImageBase
    {
        // 読込元のパス（テクスチャから作った時はnull）
        public string Path { get; protected set; }

        // コマ数
        public int Count { get; protected set; }

        // 中心（1コマの左上からのピクセル数）
        public Vector2 Center { get; set; }

        public bool IsValid { get { return isValid_(); } }

        // 1コマの幅と高さ
        public int Width { get { return getWidth_(); } }
        public int Height { get { return getHeight_(); } }
        public Vector2 Size { get { return new Vector2(Width, Height); } }

        /// <summary>
        /// Center as a fraction of the frame, x from the left and y from the top: (32, 16) in a
        /// 64x64 frame gives (0.5, 0.25). It is worked out from Center on every read, and is zero
        /// while no image is loaded.
        /// </summary>
        public Vector2 Pivot
        {
            get
            {
                if (!IsValid)
                {
                    return Vector2.zero;
                }
                int width = Width;
                int height = Height;
                return new Vector2(
                    width != 0 ? Center.x / width : 0f,
                    height != 0 ? Center.y / height : 0f);
            }
        }

        /// <summary>
        /// The shift, in frame sizes with y up, that moves the unit quad centred on the origin so
        /// that Center lands on the origin: (0, 0) for a centred Center, (0.5, -0.5) for Center at
        /// the top-left corner.
        /// </summary>
        public Vector2 Offset
        {
            get
            {
                Vector2 pivot = Pivot;
                return new Vector2(0.5f - pivot.x, pivot.y - 0.5f);
            }
        }


        /// <summary>
        /// Loads num frames from path and sets Path, Count and Center.
        /// </summary>
        public abstract void load(string path, int num, Vector2 center);

        protected abstract bool isValid_();
        protected abstract int getWidth_();
        protected abstract int getHeight_();
    }
}

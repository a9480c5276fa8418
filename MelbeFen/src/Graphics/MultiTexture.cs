/*
 * Holds a list of frame textures. The list is either one given texture or the list
 * Image.createTexture(num) returns for the Image that ImageCache holds for a path. getImage picks
 * a frame by index, and the width and height overrides report the size of frame 0.
 */
using UnityEngine;
using UnityEngine.Assertions;


namespace MelbeFen.Graphics
{
    public class MultiTexture : MultiImageBase
    {
        private System.Collections.Generic.List<Texture2D> mImages;

        public MultiTexture(Texture2D texture, int num, Vector2 center)
        {
            mImages = new System.Collections.Generic.List<Texture2D>(num);
            mImages.Add(texture);

            Count = num;
            Center = center;
            Path = null;
        }
        public MultiTexture(string path, int num)
        {
            load(path, num, new Vector2(0.5f, 0.5f));
        }
        public MultiTexture(string path, int num, Vector2 center)
        {
            load(path, num, center);
        }


        /// <summary>
        /// When ImageCache yields null, only Path changes, and the previous frames and Count stay.
        /// </summary>
        public override void load(string path, int num, Vector2 center)
        {
            Path = path;
            Image image = ImageCache.load(path);
            if( image != null)
            {
                mImages = image.createTexture(num);
                Count = num;
                Center = center;
            }
         
        }
        


        /// <summary>
        /// Floors the index and wraps it by Count, so with Count 4 an index of 5.7 selects frame 1.
        /// </summary>
        public Texture2D getImage(float index = 0f)
        {
            int i = Mathf.FloorToInt(index);
            return mImages[i % Count];
        }

        protected override bool isValid_()
        {
            return (mImages != null && mImages.Count != 0);
        }
        protected override int getWidth_()
        {
           return getImage().width;
        }

        protected override int getHeight_()
        {
            return getImage().height;
        }
    }

    
}

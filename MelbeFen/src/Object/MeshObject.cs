/*
 * Draws a textured sprite as a mesh. Awake builds a unit square from a 4×4 grid of separate quads.
 * LateUpdate stretches the square to the current tile's pixel size and pushes the tile, colour,
 * sort order and per-corner vertex offsets into the renderer's material. Texture offsets are sent
 * only when assigning Texture, Center or ShaderType has set mIsTextureDirty. The corner getters
 * compute rotated, scaled corners from Position, Angle, Scale and the texture's Pivot and Center,
 * and isContain builds on them.
 */
using System.Collections.Generic;
using UnityEngine;
using MelbeFen.Graphics;

namespace MelbeFen.Object
{
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    public class MeshObject : DrawObjectBase
    {
        // 画像リソース
        private MultiTexture _Texture;
        /// <summary>
        /// Cleared in LateUpdate after _OffsetX and _OffsetY are written, since those values then
        /// stay in the material until something changes them.
        /// </summary>
        private bool mIsTextureDirty;
        public MultiTexture Texture { get => _Texture; 
            set { mIsTextureDirty = true; _Texture = value; } 
        }

        /// <summary>
        /// Reads and writes through Texture, so Texture must be set before Center is used.
        /// </summary>
        public Vector2 Center { get => Texture.Center; set { mIsTextureDirty = true; Texture.Center = value; } }

        // シェーダに設定するようのマテリアルにテクスチャを設定している
        // ので、同じテクスチャを使おうとするとシェーダ自体を複製してくれない
        // なので、おなじテクスチャであることを知らせる必要がある
        private ShaderMgr.ShaderTypeId _ShaderType = ShaderMgr.ShaderTypeId.Unknown;
        /// <summary>
        /// Each assignment of a known shader type makes a new Material in place of the one it
        /// destroys, so this object no longer shares one with others using the same texture.
        /// Unknown leaves the material as it is.
        /// Offsets are marked dirty because the new material starts without them.
        /// </summary>
        public ShaderMgr.ShaderTypeId ShaderType { get => _ShaderType; set { _ShaderType = value; if (MeshRenderer != null && _ShaderType != ShaderMgr.ShaderTypeId.Unknown) { Destroy(MeshRenderer.material); MeshRenderer.material = new Material(ShaderMgr.GetShader(_ShaderType)); this.mIsTextureDirty = true; } } }

        // 頂点 XYのみ
        protected Vector2 VtxOffsetLT { get; set; } = new Vector2(0, 0);
        /// <summary>
        /// Together with VtxOffsetLT, these are sent every LateUpdate as _VtxOffsetX and
        /// _VtxOffsetY, packed in LT, RT, LB, RB order.
        /// </summary>
        protected Vector2 VtxOffsetRT { get; set; } = new Vector2(0, 0);
        protected Vector2 VtxOffsetLB { get; set; } = new Vector2(0, 0);
        protected Vector2 VtxOffsetRB { get; set; } = new Vector2(0, 0);
        protected Mesh Mesh { get; set; }
        protected MeshRenderer MeshRenderer { get; set; }
        protected MeshFilter MeshFilter { get; set; }

        // ファイルから読み込む //////////////////////////////////
        public virtual void loadImage(string path, int num, Vector2 center)
        {
            // Goes through the Texture setter, so the next LateUpdate resends the offsets.
            Texture = new MultiTexture(path, num, center);
        }

        public bool isContain(Vector3 pos)
        {
            // 計算量削減のために内積を使う

            // 頂点の座標
            Vector2 lt = this.getTL();
            Vector2 rt = this.getTR();
            Vector2 lb = this.getBL();
            Vector2 rb = this.getBR();

            // ベクトルと高さの内積を求める
            float is_in1 = Math.dotProduct(
                    pos - new Vector3(lt.x, lt.y), // 頂点から指定座標へのベクトル
                    lt - lb);   // 対象の直線ベクトル
            float is_in2 = Math.dotProduct(
                    pos - new Vector3(rt.x, rt.y),
                    rt - lt);
            float is_in3 = Math.dotProduct(
                    pos - new Vector3(lb.x, lb.y),
                    lb - rb);
            float is_in4 = Math.dotProduct(
                    pos - new Vector3(rb.x, rb.y),
                    rb - rt);

            // Each test takes pos minus a corner along the edge that runs into that corner, so all
            // four negative means pos lies strictly inside. With lt (0,10), rt (10,10), lb (0,0)
            // and rb (10,0), the tests become y<10, x<10, x>0 and y>0, and a point on an edge
            // returns false.
            if (is_in1 < 0 && is_in2 < 0 && is_in3 < 0 && is_in4 < 0)
            {
                return (true);
            }

            return (false);
        }

        // 真ん中に位置する
        public Rect getRect()
        {
            // Uses image 0's size. With Position (100,50), Pivot (0,0) and a 32-pixel-high image
            // at scale 2, the rect starts at y = 50 − 64 = −14 and is 64 high; Pivot is subtracted
            // unscaled.
            Vector2 size = new Vector2(Texture.getImage(0).width, Texture.getImage(0).height);
            Vector2 vec_size = new Vector2(size.x * Scale.x, size.y * Scale.y);

            // 拡縮
            return new Rect(new Vector2(Position.x, Position.y) - Texture.Pivot - new Vector2(0, vec_size.y), vec_size);
        }

        public virtual Vector2 getTL()
        {
            // Degree単位でなければ回転によるズレが出る
            float angle = this.Angle;

            Vector2 texel_size = Texture.getImage(0).texelSize;
            // Local offset of the top-left corner before scale and rotation: Pivot is multiplied
            // by the texel size (one over the image size), while Center is subtracted as it
            // stands.
            float ox = -Texture.Pivot.x * texel_size.x - Texture.Center.x;
            float oy = -Texture.Pivot.y * texel_size.y - Texture.Center.y;

            // The x offset is laid along Angle and the y offset along Angle − 90; each is scaled,
            // and both are added to Position. The other corner getters repeat this with their own
            // local offsets.
            float res_x = Position.x + (Math.lengthdir_x(ox * Scale.x, angle) + Math.lengthdir_x(oy * Scale.y, angle - 90));
            float res_y = Position.y + (Math.lengthdir_y(ox * Scale.x, angle) + Math.lengthdir_y(oy * Scale.y, angle - 90));

            return new Vector2(res_x, res_y);
        }
        public virtual Vector2 getTR()
        {
            // Degree単位でなければ回転によるズレが出る
            float angle = this.Angle;

            Vector2 texel_size = Texture.getImage(0).texelSize;
            float ox = -Texture.Pivot.x * texel_size.x - Texture.Center.x;
            float oy = -Texture.Pivot.y * texel_size.y - Texture.Center.y;

            // With width 64, Pivot zero and Center (32,16), ox is −32 and right is 32, so the left
            // and right corners sit 32 scaled units on either side of Position along Angle.
            float right = (Texture.getImage(0).width)     + ox;

            float res_x = Position.x + (Math.lengthdir_x(right * Scale.x, angle) + Math.lengthdir_x(oy * Scale.y, angle - 90));
            float res_y = Position.y + (Math.lengthdir_y(right * Scale.x, angle) + Math.lengthdir_y(oy * Scale.y, angle - 90));
            return new Vector2(res_x, res_y);
        }
        public virtual Vector2 getBL()
        {
            // Degree単位でなければ回転によるズレが出る
            float angle = this.Angle;

            Vector2 texel_size = Texture.getImage(0).texelSize;
            float ox = -Texture.Pivot.x * texel_size.x - Texture.Center.x;
            float oy = -Texture.Pivot.y * texel_size.y - Texture.Center.y;

            // Same pattern as right in getTR: the far edge is the image size plus the near offset.
            float bottom = (Texture.getImage(0).height) + oy;

            float res_x = Position.x + (Math.lengthdir_x(ox * Scale.x, angle) + Math.lengthdir_x(bottom * Scale.y, angle - 90));
            float res_y = Position.y + (Math.lengthdir_y(ox * Scale.x, angle) + Math.lengthdir_y(bottom * Scale.y, angle - 90));
            return new Vector2(res_x, res_y);
        }
        public virtual Vector2 getBR()
        {
            // Degree単位でなければ回転によるズレが出る
            float angle = this.Angle;

            Vector2 texel_size = Texture.getImage(0).texelSize;
            float ox = -Texture.Pivot.x * texel_size.x - Texture.Center.x;
            float oy = -Texture.Pivot.y * texel_size.y - Texture.Center.y;

            float ix = (Texture.getImage(0).width) + ox; // 局所x
            float iy = (Texture.getImage(0).height) + oy; // 局所y

            float x = Position.x + (Math.lengthdir_x(ix * Scale.x, angle) + Math.lengthdir_x(iy * Scale.y, angle - 90));
            float y = Position.y + (Math.lengthdir_y(ix * Scale.x, angle) + Math.lengthdir_y(iy * Scale.y, angle - 90));
            return new Vector2(x, y);
        }

        protected override void Awake()
        {
            base.Awake();
            Mesh = new Mesh();

            List<Vector3> vertices = new List<Vector3>();
            // 4x4の16マス分の頂点
            for (int vy = 0; vy < 4; vy++)
            {
                // Each cell gets its own four vertices in TL, BL, TR, BR order, so the 16 cells
                // make 64 vertices that share none.
                for (int vx = 0; vx < 4; vx++)
                {
                    // XY
                    float tmpX = 0 + (0.25f * vx) - .5f;
                    // Rows step down from y 0.5 and columns step right from x −0.5, so the grid
                    // fills a unit square centred on the origin; row 1, column 2 starts at (0,
                    // 0.25).
                    float tmpY = 0 + (-(0.25f * vy - 1)) - .5f;

                    vertices.Add(new Vector3(tmpX, tmpY));
                    vertices.Add(new Vector3(tmpX, tmpY - 0.25f));
                    vertices.Add(new Vector3(tmpX + 0.25f, tmpY));
                    vertices.Add(new Vector3(tmpX + 0.25f, tmpY - 0.25f));

                }
            }
            Mesh.vertices = vertices.ToArray();

            List<int> triangles = new List<int>();
            int vertex_idx = 0;
            for (int tri = 0; tri < 4; tri++)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Indices follow the vertex order: each cell becomes triangles (TL, TR, BL)
                    // and (TR, BR, BL), with the base index advancing 4 per cell.
                    triangles.Add(vertex_idx);
                    triangles.Add(vertex_idx + 2);
                    triangles.Add(vertex_idx + 1);

                    triangles.Add(vertex_idx + 2);
                    triangles.Add(vertex_idx + 3);
                    triangles.Add(vertex_idx + 1);
                    vertex_idx += 4;
                }
            }
            Mesh.triangles = triangles.ToArray();

            // ポリゴンの法線ベクトル
            List<Vector3> normals = new List<Vector3>();
            for (int nor = 0; nor < 4; nor++)
            {
                for (int i = 0; i < 4; i++)
                {
                    // All 64 normals point toward −z.
                    normals.Add(-Vector3.forward);
                    normals.Add(-Vector3.forward);
                    normals.Add(-Vector3.forward);
                    normals.Add(-Vector3.forward);
                }
            }
            Mesh.normals = normals.ToArray();


            // UVMapping
            List<Vector2> uv = new List<Vector2>();

            // The outer loop walks rows and the inner loop walks columns, matching the vertex
            // loop, so u = x + 0.5 and v = y + 0.5 and the texture spans the square once; row 1,
            // column 2 gets UV (0.5, 0.75).
            for (int vx = 0; vx < 4; vx++)
            {
                for (int vy = 0; vy < 4; vy++)
                {
                    // XYのみ
                    float tmp_x = 0 + (0.25f * vy);
                    float tmp_y = 1 - (0.25f * vx);

                    uv.Add(new Vector3(tmp_x, tmp_y));
                    uv.Add(new Vector3(tmp_x, tmp_y - 0.25f));
                    uv.Add(new Vector3(tmp_x + 0.25f, tmp_y));
                    uv.Add(new Vector3(tmp_x + 0.25f, tmp_y - 0.25f));

                }
            }
            Mesh.uv = uv.ToArray();

            // Present because of this class's RequireComponent attributes.
            MeshRenderer = gameObject.GetComponent<MeshRenderer>();
            MeshFilter = gameObject.GetComponent<MeshFilter>();

            MeshFilter.mesh = Mesh;

            // Bounds this large in x and y cover any position, so the renderer's bounds test does
            // not drop the mesh.
            Mesh.bounds = new Bounds(Vector3.zero, new Vector3(float.MaxValue, float.MaxValue));

        }


        // カリングするのでLateUpdateで
        protected override void LateUpdate()
        {
            base.LateUpdate();

            if (Texture != null)
            {
                // DrawIndex picks the tile from the MultiTexture anew each frame.
                Texture2D tile = Texture.getImage(DrawIndex);

                Vector3 scale = transform.localScale;
                // The unit mesh is scaled to the tile's pixel size: a 64×32 tile with localScale
                // (1,1) coming in gives (64,32).
                scale.x *= tile.width;
                scale.y *= tile.height;
                transform.localScale = scale;
                MeshRenderer.sortingOrder = DrawOrder;

                // Reading .material gives this renderer its own material instance to write into.
                MeshRenderer.material.mainTexture = tile;

                MeshRenderer.material.SetVector("_VtxOffsetX", new Vector4(VtxOffsetLT.x, VtxOffsetRT.x, VtxOffsetLB.x, VtxOffsetRB.x));
                MeshRenderer.material.SetVector("_VtxOffsetY", new Vector4(VtxOffsetLT.y, VtxOffsetRT.y, VtxOffsetLB.y, VtxOffsetRB.y));
                MeshRenderer.material.color = this.Color;

                // The offsets change only with the texture, its centre or the material, so they
                // are written once after any of those changes.
                if (mIsTextureDirty)
                {
                    Vector2 ofs = Texture.Offset;

                    MeshRenderer.material.SetFloat("_OffsetX", ofs.x);
                    MeshRenderer.material.SetFloat("_OffsetY", ofs.y);
                    mIsTextureDirty = false;
                }
            }
        }

    }
}

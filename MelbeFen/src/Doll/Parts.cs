/*
 * A doll part that turns animated status values, an optional two-point spring simulation and its
 * parent's transform into a draw angle, position, draw order and corner-scale vertex offsets for
 * its mesh. Each StatusValue holds an inner value that accumulates a per-call diff, an additive
 * offset and a one-shot force. updateStatus advances the inner values and the ragdoll step and,
 * when asked, reserves a view refresh. postUpdateStatus eases the ragdoll angle. updateParts
 * rebuilds Value and ValueView, runs UpdateCallBack, then applies order and scale, and
 * updatePosition places the part relative to Parent or the Root doll using whatever the parent
 * last computed.
 */
using System;
using UnityEngine;
using MelbeFen.Object;

namespace MelbeFen.Doll
{
    public class Parts : MeshObject {
        protected override void Awake() {
            base.Awake();

            // Object mode has Unity derive motion vectors from this renderer's own transform
            // movement.
            MeshRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.Object;
        }

        Texture2D mSubTexture;
        /// <summary>
        /// The setter pushes the texture to the renderer's material under the shader property
        /// _SubTex. The getter only returns the stored field, so a texture changed directly on the
        /// material is not reflected here.
        /// </summary>
        public Texture2D SubTexture {
            get { return mSubTexture; }
            set {
                mSubTexture = value;
                MeshRenderer.material.SetTexture("_SubTex", mSubTexture);
            }
        }

        public bool      IsRagDoll;
        public DollObject Root;
        public Parts     Parent;
        public Parts     TemplateRoot;
        public bool      IsBaseDoll;
        /// <summary>
        /// When this is set and a Parent exists, updateViewStatus_ combines this part's corner
        /// scales with the parent's inherited ones and scales Offset by the parent corner nearest
        /// to it.
        /// </summary>
        public bool      IsApplyParentScale;

        #region Status
        /// <summary>
        /// ValueInner accumulates ValueDiff in updateStatus. Value is ValueInner plus ValueOffset,
        /// or ValueForce, rebuilt in updateViewStatus_. ValueView is the parent-adjusted result
        /// used for drawing and is filled only for Offset and the four scales.
        /// </summary>
        public class StatusValue<T> {
            public T ValueView;
            public T Value;
            public T ValueInner;
            public T ValueDiff;
            public T ValueOffset;

            T mValueForce;
            /// <summary>
            /// Assigning raises IsForce. The next reserved refresh uses this value once and clears
            /// the flag. Order and Index instead copy it into ValueInner, so their forced value
            /// persists.
            /// </summary>
            public T ValueForce {
                get { return mValueForce; }
                set {
                    mValueForce = value;
                    IsForce = true;
                }
            }
            public bool IsForce = false;
        }

        public StatusValue<Vector2> Offset      = new StatusValue<Vector2>();
        public StatusValue<float>   DrawAngle   = new StatusValue<float>();
        public StatusValue<int>     Order       = new StatusValue<int>();
        public StatusValue<int>     Index       = new StatusValue<int>();

        public StatusValue<Vector2> ScaleLT     = new StatusValue<Vector2>();
        public StatusValue<Vector2> ScaleRT     = new StatusValue<Vector2>();
        public StatusValue<Vector2> ScaleLB     = new StatusValue<Vector2>();
        public StatusValue<Vector2> ScaleRB     = new StatusValue<Vector2>();
        /// <summary>
        /// Corner scales after parent inheritance and Frip. They start at one, so a child that
        /// reads a parent not yet refreshed multiplies by one.
        /// </summary>
        public Vector2   InheritedScaleLT { get; private set; } = Vector2.one;
        public Vector2   InheritedScaleRT { get; private set; } = Vector2.one;
        public Vector2   InheritedScaleLB { get; private set; } = Vector2.one;
        public Vector2   InheritedScaleRB { get; private set; } = Vector2.one;

        public StatusValue<Vector2> Frip = new StatusValue<Vector2>();

        public StatusValue<float>   ReferenceValue = new StatusValue<float>();
        public StatusValue<float>   ReferenceRate  = new StatusValue<float>();
        public StatusValue<string>  ReferenceParts = new StatusValue<string>();
        public enum ReferenceTypeId {
            cNone,
            cAdd,
            cSub,
            cMulti,
            cReverseMulti,
        }
        public StatusValue<ReferenceTypeId> ReferenceType = new StatusValue<ReferenceTypeId>();
        #endregion

        #region Physical
        /// <summary>
        /// PhysInfo.update subtracts this value plus 90 from the target angle. The default -90
        /// cancels out, so an unparented ragdoll gets target angle 0 and a gravity step of (0,-1).
        /// </summary>
        public float RagDollGravDir     = -90.0f;
        /// <summary>
        /// Easing factor for InnerAngle in postUpdate: 0.15 closes 15% of the gap to the measured
        /// angle on each call.
        /// </summary>
        public float RagDollAngleChagneRate = 0.15f;
        /// <summary>
        /// Multiplies the rotated offset in updatePosition. For example, 0.5 halves the distance
        /// from the parent and 0 places the part on the parent's position.
        /// </summary>
        public float ParentOffsetRate   = 1.0f;
        /// <summary>
        /// A two-point spring. Root is pinned to the connection point, and Tip falls under a
        /// rotated unit gravity and is pulled back toward Length from Root. InnerAngle smooths the
        /// Root-to-Tip direction.
        /// </summary>
        public class PhysInfo {
            public class PhysPoint {
                public Vector2 Speed = new Vector2(0.0f, 100.0f);
                public Vector2 Position;
                /// <summary>
                /// Rotates the up vector by -angle, which gives the unit step (sin a, -cos a): 0
                /// points down (0,-1) and 90 points right (1,0). The step is added to Speed, then
                /// Speed to Position. Speed starts at (0,100), so the tip first moves up by a large
                /// step until damping and gravity take over.
                /// </summary>
                public void update(float angle) {
                    Vector2 up = new Vector2(0.0f, 1.0f);
                    Vector2 grav = new Vector2(0.0f, 0.0f);
                    float mat_rad = Math.FDeg2Rad * -angle;
                    grav.x = up.x * Mathf.Cos(mat_rad) - up.y * Mathf.Sin(mat_rad);
                    grav.y = up.x * Mathf.Sin(mat_rad) - up.y * Mathf.Cos(mat_rad);
                    Speed    += grav;
                    Position += Speed;
                }
            }
            public Parts     Owner;
            public Parts     Parent;

            public PhysPoint Root = new PhysPoint();
            public PhysPoint Tip = new PhysPoint();

            public float    SpringRate  = 0.1f;
            public float    DumperRate  = 0.02f;
            public float    Length      = 8.0f;

            public float    BaseAngle;
            public float    InnerAngle;
            public bool     IsSleep     = true;

            /// <summary>
            /// Root attaches to a ragdoll parent's simulated tip, to a non-ragdoll parent's
            /// Position, or to this part's own Position when it has no parent.
            /// </summary>
            public Vector2 getConnectPosition() {
                if (Parent) {
                    if (Parent.IsRagDoll) {
                        return Parent.getPhysInfo().Tip.Position;
                    }
                    else {
                        return Parent.Position;
                    }
                }
                else {
                    return Owner.Position;
                }
            }
            /// <summary>
            /// Angles are in degrees, measured so a tip straight below the root gives 0 and a tip
            /// to its right gives 90: atan2(-1,0) is -90, and adding 90 gives 0.
            /// </summary>
            public float getAbsAngle() {
                Vector2 radial = ( Tip.Position - Root.Position );
                // Coincident points return 0 instead of atan2(0,0)+90, which would be 90.
                if(Tip.Position == Root.Position) {
                    return 0.0f;
                }
                return Math.FRad2Deg * Mathf.Atan2(radial.y, radial.x) + 90.0f;
            }
            /// <summary>
            /// The angle is relative to the parent's smoothed InnerAngle, so each ragdoll part in a
            /// chain bends only by its own amount. Without a parent it is the absolute smoothed
            /// angle.
            /// </summary>
            public float getAngle() {
                float ret = InnerAngle;
                if (Parent) {
                    ret -= Parent.getPhysInfo().InnerAngle;
                }

                return ret;
            }

            /// <summary>
            /// updateStatus clears IsSleep only for ragdoll parts, so other parts return here
            /// unchanged.
            /// </summary>
            public void update() {
                if (IsSleep) {
                    return;
                }

                float tgt_angle = 0.0f;
                // A non-ragdoll parent supplies its drawn Angle, and a ragdoll parent passes on
                // its own BaseAngle. A ragdoll chain therefore inherits the angle of its first
                // non-ragdoll ancestor.
                if (Parent) {
                    if (!Parent.IsRagDoll) {
                        BaseAngle = Parent.Angle;
                    }
                    else {
                        BaseAngle = Parent.getPhysInfo().BaseAngle;
                    }

                    tgt_angle = BaseAngle;
                }
                tgt_angle -= Owner.RagDollGravDir + 90.0f;
                // With Root.Frip 1, BaseAngle 30 and the default gravity direction, the target
                // becomes (30 - 0) * -1 = -30, giving the step (-0.5, -0.87).
                tgt_angle *= -Owner.Root.Frip;

                Root.update(tgt_angle);
                Tip.update(tgt_angle);

                // Root is snapped back to the connection point after its integration step, so only
                // Tip moves freely.
                Root.Position = getConnectPosition();

                Vector2 pos_correct = ( getConnectPosition() - Root.Position );
                Root.Position += pos_correct * 0.5f;
                Root.Speed    += pos_correct * SpringRate;

                // With len 18, Length 8 and SpringRate 0.1, the tip moves 1.0 toward Root and
                // gains the same speed. When len is shorter than Length the sign flips and the tip
                // is pushed away. The len check avoids dividing by zero.
                Vector2 diff = (Root.Position - Tip.Position);
                float   len  = diff.magnitude;
                if (len > 0.0f) {
                    Vector2 dir     = diff / len;
                    Vector2 affect  = SpringRate * ( len - Length ) * dir;
                    Tip.Position   += affect;
                    Tip.Speed      += affect;
                }

                // Keeps 80% of the tip's speed per update.
                Tip.Speed *= 0.8f; // ダンパ
            }
            public void postUpdate() {
                if (IsSleep) {
                    return;
                }

                float abs_angle = getAbsAngle();
                // For example, InnerAngle 0, a measured angle of 30 and rate 0.15 give 4.5 after
                // one call.
                InnerAngle += (abs_angle - InnerAngle) * Owner.RagDollAngleChagneRate;
            }
        }
        PhysInfo mPhysInfo = new PhysInfo();
        public PhysInfo getPhysInfo() {
            return mPhysInfo;
        }
        #endregion

        #region Interface
        public delegate void UpdateCallBackDelegate();
        /// <summary>
        /// Starts as an empty lambda so updateParts can call it without a null check. It runs on
        /// every updateParts call, after view values are rebuilt and before order and scale are
        /// applied.
        /// </summary>
        public UpdateCallBackDelegate UpdateCallBack { get; set; } = () => { };

        #endregion
        
        #region UpdateStatus
        /// <summary>
        /// Each call adds one diff, so a DrawAngle diff of 2 over 10 calls adds 20. The physics
        /// owner and parent are reassigned on every call, so a change to Parent or IsRagDoll takes
        /// effect on the next step. Passing false never cancels a refresh that is already reserved.
        /// </summary>
        public void updateStatus(bool is_update) {
            DrawAngle.ValueInner += DrawAngle.ValueDiff;
            Offset.ValueInner    += Offset.ValueDiff;

            ScaleLT.ValueInner   += ScaleLT.ValueDiff;
            ScaleRT.ValueInner   += ScaleRT.ValueDiff;
            ScaleLB.ValueInner   += ScaleLB.ValueDiff;
            ScaleRB.ValueInner   += ScaleRB.ValueDiff;

            ReferenceValue.ValueInner += ReferenceValue.ValueDiff;

            mPhysInfo.IsSleep = !IsRagDoll;
            mPhysInfo.Owner   = this;
            mPhysInfo.Parent  = Parent;
            mPhysInfo.update();

            if (is_update) {
                mIsReserveUpdate = true;
            }
        }
        /// <summary>
        /// Kept apart from updateStatus so the angle is eased after the tip has moved. Call it
        /// before updateParts if the refreshed DrawAngle should include this step.
        /// </summary>
        public void postUpdateStatus() {
            mPhysInfo.postUpdate();
        }
        /// <summary>
        /// Ragdoll parts take their angle from the simulation times Root.Frip instead of from
        /// ValueInner, but ValueOffset and a pending force still apply on top.
        /// </summary>
        void updateViewStatus_() {
            if (IsRagDoll) {
                DrawAngle.Value = mPhysInfo.getAngle() * Root.Frip;
            }
            else {
                DrawAngle.Value = DrawAngle.ValueInner;
            }
            Offset.Value = Offset.ValueInner;

            ScaleLT.Value = ScaleLT.ValueInner;
            ScaleRT.Value = ScaleRT.ValueInner;
            ScaleLB.Value = ScaleLB.ValueInner;
            ScaleRB.Value = ScaleRB.ValueInner;

            ReferenceValue.Value = ReferenceValue.ValueInner;

            DrawAngle.Value += DrawAngle.ValueOffset;
            Offset.Value    += Offset.ValueOffset;

            ScaleLT.Value   += ScaleLT.ValueOffset;
            ScaleRT.Value   += ScaleRT.ValueOffset;
            ScaleLB.Value   += ScaleLB.ValueOffset;
            ScaleRB.Value   += ScaleRB.ValueOffset;

            ReferenceValue.Value += ReferenceValue.ValueOffset;

            if(DrawAngle.IsForce) {
                DrawAngle.Value = DrawAngle.ValueForce;
                DrawAngle.IsForce = false;
            }
            if(Offset.IsForce) {
                Offset.Value = Offset.ValueForce;
                Offset.IsForce = false;
            }
            if(ScaleLT.IsForce) {
                ScaleLT.Value = ScaleLT.ValueForce;
                ScaleLT.IsForce = false;
            }
            if(ScaleRT.IsForce) {
                ScaleRT.Value = ScaleRT.ValueForce;
                ScaleRT.IsForce = false;
            }
            if(ScaleLB.IsForce) {
                ScaleLB.Value = ScaleLB.ValueForce;
                ScaleLB.IsForce = false;
            }
            if(ScaleRB.IsForce) {
                ScaleRB.Value = ScaleRB.ValueForce;
                ScaleRB.IsForce = false;
            }
            // Frip has no inner or offset step here, so its Value changes only through a force.
            // The scale products below read Frip.ValueInner.
            if(Frip.IsForce) {
                Frip.Value = Frip.ValueForce;
                Frip.IsForce = false;
            }
            if(ReferenceValue.IsForce) {
                ReferenceValue.Value = ReferenceValue.ValueForce;
                ReferenceValue.IsForce = false;
            }

            // The parent's inherited scales are read as last computed, so the parent must be
            // refreshed first for this frame's values to carry down.
            if(Parent && IsApplyParentScale) {
                InheritedScaleLT = Math.Mul(   ScaleLT.Value, Parent.InheritedScaleLT   );
                InheritedScaleRT = Math.Mul(   ScaleRT.Value, Parent.InheritedScaleRT   );
                InheritedScaleLB = Math.Mul(   ScaleLB.Value, Parent.InheritedScaleLB   );
                InheritedScaleRB = Math.Mul(   ScaleRB.Value, Parent.InheritedScaleRB   );
                InheritedScaleLT = Math.Mul(InheritedScaleLT,               Frip.ValueInner   );
                InheritedScaleRT = Math.Mul(InheritedScaleRT,               Frip.ValueInner   );
                InheritedScaleLB = Math.Mul(InheritedScaleLB,               Frip.ValueInner   );
                InheritedScaleRB = Math.Mul(InheritedScaleRB,               Frip.ValueInner   );
                ScaleLT.ValueView = InheritedScaleLT;
                ScaleRT.ValueView = InheritedScaleRT;
                ScaleLB.ValueView = InheritedScaleLB;
                ScaleRB.ValueView = InheritedScaleRB;

                // 平行移動量は親のパーツに近い部分の情報だけ継承する
                Vector2 scale_apply_rate;
                switch(Math.CheckQuadrant(Offset.ValueInner)) {
                    case Math.Quadrant.I:
                        scale_apply_rate = Parent.InheritedScaleRT;
                        break;

                    case Math.Quadrant.II:
                        scale_apply_rate = Parent.InheritedScaleLT;
                        break;

                    case Math.Quadrant.III:
                        scale_apply_rate = Parent.InheritedScaleLB;
                        break;

                    case Math.Quadrant.IV:
                        scale_apply_rate = Parent.InheritedScaleRB;
                        break;

                    case Math.Quadrant.IorII:
                        scale_apply_rate = ( Parent.InheritedScaleLT + Parent.InheritedScaleRT ) * 0.5f;
                        break;

                    case Math.Quadrant.IIIorIV:
                        scale_apply_rate = (Parent.InheritedScaleLB + Parent.InheritedScaleRB) * 0.5f;
                        break;

                    case Math.Quadrant.IIorIII:
                        scale_apply_rate = (Parent.InheritedScaleLT + Parent.InheritedScaleLB) * 0.5f;
                        break;

                    case Math.Quadrant.IorIV:
                        scale_apply_rate = (Parent.InheritedScaleRT + Parent.InheritedScaleRB) * 0.5f;
                        break;

                    default:
                        scale_apply_rate = Vector2.one;
                        break;
                }
                Offset.ValueView = Math.Mul(Offset.Value, scale_apply_rate);
            }
            else {
                // Without inheritance, the part's own scales times Frip.ValueInner become the
                // inherited values its children read.
                InheritedScaleLT = ScaleLT.Value;
                InheritedScaleRT = ScaleRT.Value;
                InheritedScaleLB = ScaleLB.Value;
                InheritedScaleRB = ScaleRB.Value;
                InheritedScaleLT = Math.Mul(InheritedScaleLT,       Frip.ValueInner   );
                InheritedScaleRT = Math.Mul(InheritedScaleRT,       Frip.ValueInner   );
                InheritedScaleLB = Math.Mul(InheritedScaleLB,       Frip.ValueInner   );
                InheritedScaleRB = Math.Mul(InheritedScaleRB,       Frip.ValueInner   );
                ScaleLT.ValueView = InheritedScaleLT;
                ScaleRT.ValueView = InheritedScaleRT;
                ScaleLB.ValueView = InheritedScaleLB;
                ScaleRB.ValueView = InheritedScaleRB;

                Offset.ValueView = Offset.Value;
            }
        }
        /// <summary>
        /// Order stacks on the parent's DrawOrder, or on the doll's CurrentDollOrder for a part
        /// without a parent: a parent at 10 plus Order 2 gives 12. updateStatus adds no diff to
        /// Order or Index, so they change only through a force.
        /// </summary>
        void applyOrder_() {
            int root_draw_order = Parent ? Parent.DrawOrder : Root.CurrentDollOrder;

            if (Order.IsForce) {
                Order.ValueInner = Order.ValueForce;
                Order.IsForce = false;
            }
            DrawOrder = root_draw_order + Order.ValueInner;

            if (Index.IsForce) {
                Index.ValueInner = Index.ValueForce;
                Index.IsForce = false;
            }
            DrawIndex = Index.ValueInner;
        }
        /// <summary>
        /// A scale of 1 gives no offset. With pivot (0.5,0.5) and ScaleLT.x 2, VtxOffsetLT.x is
        /// -0.5. With pivot.x 0 the left corners stay put, and ScaleRT.x 2 moves the right-top
        /// corner by 1.
        /// </summary>
        void applyScale_() {
            if (Texture != null) {
                //  ScaleLT      ScaleRT
                //
                //
                //
                //  ScaleLB      ScaleRB
                Vector2 pivot = Texture.Pivot;

                // scaleが1.0の時のoffsetは0,0
                VtxOffsetLT = new Vector2(-(ScaleLT.ValueView.x - 1) * pivot.x, (ScaleLT.ValueView.y - 1) *        pivot.y);
                // Right corners use 1 - pivot.x and bottom corners use 1 - pivot.y, so growth is
                // split by the pivot's distance to each edge. Bottom y offsets are negated, so
                // scales above 1 move bottom corners down and top corners up.
                VtxOffsetRT = new Vector2(  (ScaleRT.ValueView.x - 1) * (1 - pivot.x), (ScaleRT.ValueView.y - 1) *  pivot.y);
                VtxOffsetLB = new Vector2(-(ScaleLB.ValueView.x - 1) * pivot.x, -(ScaleLB.ValueView.y - 1) * (1 -  pivot.y));
                VtxOffsetRB = new Vector2(  (ScaleRB.ValueView.x - 1) * (1 - pivot.x), -(ScaleRB.ValueView.y - 1) * (1 - pivot.y));
            }
        }
        /// <summary>
        /// Reads the parent's Position and Angle as they currently stand, so parents should be
        /// positioned before their children for a consistent frame. z always comes from the Root
        /// doll's transform.
        /// </summary>
        public void updatePosition() {
            //--------------------------------------------------------------------------
            //パーツの親子関係更新

            // 親のパーツの座標を更新する
            Vector3 parent_pos = Position;
            float   parent_ang = 0;
            if (Parent) {
                parent_pos = Parent.Position;
                parent_ang = Parent.Angle;
            }
            else {
                parent_pos = Root.transform.position;
            }
            parent_pos.z = Root.transform.position.z;

            // Angles are absolute: the parent's Angle plus this part's DrawAngle.Value.
            Angle = parent_ang + DrawAngle.Value;

            // Positionの更新
            //x = px + ox * cosθ – oy * sinθ
            //y = py + ox * sinθ + oy * cosθ
            //
            {
                float off_base_angle = Math.FDeg2Rad * parent_ang;
                // cos(θ-90°) and sin(θ-90°) equal sin θ and -cos θ. At parent angle 0, an offset
                // (3,2) therefore yields (3·Root.Frip, -2), and only x is multiplied by Root.Frip.
                Vector3 body_off = new Vector3(
                    (Offset.ValueView.x * Mathf.Cos(off_base_angle) + Offset.ValueView.y * Mathf.Cos(off_base_angle - 90 * Math.FDeg2Rad)) * Root.Frip,
                    Offset.ValueView.x * Mathf.Sin(off_base_angle) + Offset.ValueView.y * Mathf.Sin(off_base_angle - 90 * Math.FDeg2Rad),
                    0.0f);
                Position = parent_pos + body_off * ParentOffsetRate;
            }

            // The x scale follows Root.Frip on every call, matching the offset's x factor above,
            // while y keeps its current value.
            Scale = new Vector2(
                    Root.Frip,
                    Scale.y
                    );
        }

        /// <summary>
        /// updateStatus(true) sets this flag and updateParts clears it at the end. While it is
        /// false, updateParts only runs the callback and leaves view values, order and vertex
        /// offsets as they were.
        /// </summary>
        bool mIsReserveUpdate;
        public void updateParts() {
            if (mIsReserveUpdate) {
                updateViewStatus_();
            }

            // The callback sees this refresh's Value and ValueView. Order or Index forces it sets
            // are applied below in the same call, while other forces wait for the next reserved
            // refresh.
            UpdateCallBack();

            if(mIsReserveUpdate) {
                applyOrder_();
                applyScale_();

                mIsReserveUpdate = false;
            }
        }
        #endregion
    }
}

/*
 * Base class for circular trigger areas that run an action, execute_, when the main player crosses
 * their edge. The trigger callbacks set or clear IsInside only for bodies whose Parent is the main
 * player's object. Update compares IsInside with the previous frame's value to find an entering or
 * leaving edge. initialize or prepare resets that state before play. Subclasses override execute_
 * and chain loadData, saveData and getParam, handling their own keys and then calling down to this
 * class.
 */
using UnityEngine;
using MelbeFen.Collision;
using MelbeFen.File;
using MelbeFen.Graphics;
using MelbeFen.Graphics.Primitive;
using MelbeFen.Util;
namespace MelbeFen.Map
{
    /// <summary>
    /// マップに特殊効果を与えるタイプの当たり判定
    /// </summary>
    public class MapAreaObjBase : CollisionRigidBody
    {
        /// <summary>
        /// IsOnce limits execute_ to the first detected edge; IsWaitAway makes the leaving edge
        /// count instead of the entering one.
        /// </summary>
        public bool IsOnce { get; set; }
        public bool IsWaitAway { get; set; }
        /// <summary>
        /// Updated by the trigger callbacks; only the main player's bodies set it and clear it.
        /// </summary>
        public bool IsInside { get; private set; }
        public bool IsAlreadyHit { get; private set; }
        /// <summary>
        /// IsInside as it stood at the end of the last Update; an edge is any frame where the two
        /// differ.
        /// </summary>
        bool mIsInsidePrev;

        public virtual void initialize ()
        {
            IsInside = false;
            this.mIsInsidePrev = false;

            this.IsAlreadyHit = false;
        }

        public virtual void prepare()
        {
            IsInside = false;
            this.mIsInsidePrev = false;

            IsAlreadyHit = false;
        }

        protected override void Awake()
        {
            base.Awake();

            Shape = ShapeId.Circle;

            TriggerEnterCallback = (col) =>
                {
                    CollisionRigidBody body = col.gameObject.GetComponent<CollisionRigidBody>();
                    // Other colliders, and any contact while there is no main player, leave
                    // IsInside untouched.
                    if(body && Framework.MainPlayer)
                    {
                        if(Framework.MainPlayer.gameObject == body.Parent)
                        {
                            IsInside = true;
                        }
                    }
                    return CallbackResult.Through;
                };

            TriggerExitCallback = (col) =>
                {
                    // As on entering, only a body whose Parent is the main player's object counts.
                    CollisionRigidBody body = col.gameObject.GetComponent<CollisionRigidBody>();
                    if(body && Framework.MainPlayer)
                    {
                        if(Framework.MainPlayer.gameObject == body.Parent)
                        {
                            IsInside = false;
                        }
                    }
                    return CallbackResult.Through;
                };
        }

        protected override void Update ()
        {
            base.Update();

            if(IsWaitAway)
            {
                // Example with IsOnce: the player leaves, execute_ runs and IsAlreadyHit becomes
                // true, and a later leaving edge skips execute_. Without IsOnce, every leaving
                // edge runs it.
                if(mIsInsidePrev && !IsInside)
                {
                    if (IsOnce)
                    {
                        if (!IsAlreadyHit)
                        {
                            execute_();
                        }
                    }
                    else
                    {
                        execute_();
                    }

                    // Set on every edge, so if IsOnce is switched on after an earlier edge, no
                    // further execute_ happens.
                    IsAlreadyHit = true;
                }
            }
            else
            {
            if (!mIsInsidePrev && IsInside)
            {
                if (IsOnce)
                {
                    if (!IsAlreadyHit)
                    {
                        execute_();
                    }
                }
                else
                {
                    execute_();
                }

                IsAlreadyHit = true;
            }
            }

            // If the player enters and leaves between two Updates, IsInside ends where it started
            // and no edge is seen.
            mIsInsidePrev = IsInside;
        }

        protected virtual void setup_ ()
        {
        }

        protected virtual void execute_ ()
        {
        }

        public virtual void loadData (RawData.Node node)
        {
            foreach(var child in node.getChild())
            {
                switch(child.Name)
                {
                    case "Position": Position = child.getValue<Vector3>(); break;
                    case "Size": Size = child.getValue<Vector2>(); break;
                    case "IsOnce": IsOnce = child.getValue<bool>(); break;
                    case "IsWaitAway": IsWaitAway = child.getValue<bool>(); break;
                }
            }
        }

        public virtual void saveData (ref RawData.Node node)
        {
            node.addChild("Position", Position);
            node.addChild("Size", Size);
            node.addChild("IsOnce", IsOnce);
            node.addChild("IsWaitAway", IsWaitAway);
        }

        public virtual Param setParam(string param, Param set_val)
        {
            return getParam(param, set_val);
        }

        public virtual Param getParam(string param, Param set_val = null)
        {
            switch (param)
            {
                case "Position":
                    // The Vector2 setter puts z at 0, and the getter returns only x and y.
                    if (set_val != null) Position = set_val.Vector2Value;
                    return new Param(new Vector2(Position.x, Position.y));
                case "Size":
                    // Size is set square from one float, and only its x is returned.
                    if (set_val != null) Size = new Vector2(set_val.FloatValue, set_val.FloatValue);
                    return new Param(Size.x);
                case "IsOnce":
                    if (set_val != null) IsOnce = set_val.BoolValue;
                    return new Param(IsOnce);
                case "IsWaitAway":
                    if (set_val != null) IsWaitAway = set_val.BoolValue;
                    return new Param(IsWaitAway);
            }

            // Unknown keys give an empty Param; subclasses reach this point after their own cases
            // miss.
            return new Param();

        }
    }
}

/*
 * An area that spawns a DollObject by name at its own Position plus CreateOffset. With
 * IsPrepareCreate the spawn happens in prepare; otherwise it happens in execute_, that is,
 * whenever the base class's trigger rules fire. While debug drawing is on, it labels itself with
 * the doll name each frame. It saves, loads and exposes its fields through the same Node and Param
 * paths as the other areas.
 */
using UnityEngine;
using MelbeFen.Debug;
using MelbeFen.Doll;
using MelbeFen.File;
using MelbeFen.Graphics.Primitive;
using MelbeFen.Util;

namespace MelbeFen.Map
{
    public class DollCreateArea : MapAreaObjBase
    {
        public string CreateDollName { get; set; } = "";
        public Vector3 CreateOffset { get; set; } = Vector3.zero;
        public bool IsPrepareCreate { get; set; }

        public override void prepare()
        {
            base.prepare();

            if (IsPrepareCreate)
            {
                createDoll_();
            }
        }

        protected override void Update()
        {
            base.Update();

            if (IsDebugDraw)
            {
                PrimitiveDrawer.AddText(Position, 16, new Vector2(10, 10), CreateDollName, Color.red);
            }
        }

        public override void loadData(RawData.Node node)
        {
            foreach (var child in node.getChild())
            {
                switch (child.Name)
                {
                    case "CreateDollName": CreateDollName = child.getValue<string>(); break;
                    case "CreateOffset": CreateOffset = child.getValue<Vector3>(); break;
                    case "IsPrepareCreate": IsPrepareCreate = child.getValue<bool>(); break;
                }
            }

            base.loadData(node);
        }

        public override void saveData(ref RawData.Node node)
        {
            node.addChild("Type", "DollCreateArea");
            node.addChild("CreateDollName", CreateDollName);
            node.addChild("CreateOffset", CreateOffset);
            node.addChild("IsPrepareCreate", IsPrepareCreate);

            base.saveData(ref node);
        }

        protected override void execute_()
        {
            // Skipped when IsPrepareCreate is set, so a doll made in prepare is not made again on
            // contact.
            if (!IsPrepareCreate)
            {
                createDoll_();
            }
        }

        void createDoll_()
        {
            var doll = DollObject.Create(CreateDollName);

            // A failed create is logged under the DollCreateArea tag, and nothing is placed.
            if (doll == null)
            {
                Debug.Logger.AddLog("DollCreateArea", CreateDollName + "が生成できませんでした");
                return;
            }

            // 生成オフセットを反映
            doll.transform.position = this.Position + CreateOffset;
        }

        public override Param getParam(string param, Param set_val = null)
        {
            switch (param)
            {
                // The Param keys here (DollName, Offset) differ from the save keys
                // (CreateDollName, CreateOffset), so editor code and data files must each use
                // their own set.
                case "DollName":
                    if (set_val != null) CreateDollName = set_val.StringValue;
                    return new Param(CreateDollName);
                case "Offset":
                    // Setting through Offset takes a Vector2, so CreateOffset's z becomes 0, and
                    // the getter returns only x and y.
                    if (set_val != null) CreateOffset = set_val.Vector2Value;
                    return new Param(new Vector2(CreateOffset.x, CreateOffset.y));
                case "IsPrepareCreate":
                    if (set_val != null) IsPrepareCreate = set_val.BoolValue;
                    return new Param(IsPrepareCreate);
            }

            return base.getParam(param, set_val);
        }
    }
}

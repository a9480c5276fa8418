/*
 * Marks a numbered start position. In prepare, it writes its Position and Frip flag into MapMgr's
 * StartPos and StartFrip at index StartPosId. It has no execute_ override, so contact with the
 * player does nothing beyond the base class's edge bookkeeping.
 */
using UnityEngine;
using MelbeFen.Collision;
using MelbeFen.File;
using MelbeFen.Graphics;
using MelbeFen.Graphics.Primitive;
using MelbeFen.Util;
namespace MelbeFen.Map
{
    public class StartPosLocatorArea : MapAreaObjBase
    {
        public int StartPosId { get; set; }
        public bool Frip { get; set; }

        protected override void Awake()
        {
            base.Awake();

            DebugDrawColor = new Color(0f, 1f, 1f, 0.25f );
        }

        public override void prepare()
        {
            base.prepare();

            // When two locators share a StartPosId, the values of the one prepared later remain;
            // under MapAreaObjMgr.prepare, that is the later one in AreaList.
            MapMgr.instance.StartPos[StartPosId] = Position;
            MapMgr.instance.StartFrip[StartPosId] = Frip;
        }

        public override void loadData(RawData.Node node)
        {
            foreach (var child in node.getChild())
            {
                switch (child.Name)
                {
                    case "StartPosId": StartPosId = child.getValue<int>(); break;
                    case "Frip": Frip = child.getValue<bool>(); break;
                }
            }

            base.loadData(node);
        }

        public override void saveData(ref RawData.Node node)
        {
            node.addChild("Type", "StartPosLocatorArea");
            node.addChild("StartPosId", StartPosId);
            node.addChild("Frip", Frip);

            base.saveData(ref node);
        }

        public override Param getParam(string param, Param set_val = null)
        {
            switch (param)
            {
                case "StartPosId":
                    if (set_val != null) StartPosId = set_val.IntValue;
                    return new Param(StartPosId);
                case "Frip":
                    if (set_val != null) Frip = set_val.BoolValue;
                    return new Param(Frip);
            }

            return base.getParam(param, set_val);
        }
    }
}

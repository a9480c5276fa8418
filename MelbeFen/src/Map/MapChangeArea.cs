/*
 * Switches to another map and area when the main player crosses this trigger, using the base
 * class's enter or leave detection. TargetMap and TargetArea round-trip through RawData nodes and
 * are exposed to the editor under the same key names.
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
    /// execute_ runs on the enter edge, or on the leave edge with IsWaitAway, and only the first
    /// time with IsOnce.
    /// </summary>
    public class MapChangeArea : MapAreaObjBase
    {
        /// <summary>
        /// Both default to empty strings and are passed unchanged to changeStage if never loaded or
        /// set.
        /// </summary>
        public string TargetMap { get; set; } = "";
        public string TargetArea { get; set; } = "";

        protected override void Awake()
        {
            base.Awake();

            // Blue at quarter alpha tells change areas apart from green BGM and cyan
            // start-position areas in debug drawing.
            DebugDrawColor = new Color( 0f, 0f, 1f, 0.25f);
        }

        public override void loadData(RawData.Node node)
        {
            foreach (var child in node.getChild())
            {
                switch (child.Name)
                {
                    case "TargetMap": TargetMap = child.getValue<string>(); break;
                    case "TargetArea": TargetArea = child.getValue<string>(); break;
                }
            }

            base.loadData(node);
        }

        public override void saveData(ref RawData.Node node)
        {
            // Type must stay MapChangeArea to match the loader.
            node.addChild("Type", "MapChangeArea");
            node.addChild("TargetMap", TargetMap);
            node.addChild("TargetArea", TargetArea);

            base.saveData(ref node);
        }

        protected override void execute_()
        {
            // Changes stage to the target map and area; the third argument is always 0 here.
            MapMgr.instance.changeStage(TargetMap, TargetArea, 0);
        }

        public override Param getParam(string param, Param set_val = null)
        {
            switch (param)
            {
                case "TargetMap":
                    if (set_val != null) TargetMap = set_val.StringValue;
                    return new Param(TargetMap);
                case "TargetArea":
                    if (set_val != null) TargetArea = set_val.StringValue;
                    return new Param(TargetArea);
            }

            // Other keys, such as Position or Size, are handled by the base, which returns an
            // empty Param for unknown names.
            return base.getParam(param, set_val);
        }
    }
}

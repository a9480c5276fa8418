/*
 * A trigger area that changes the background music. prepare registers the track with BgmMgr under
 * FileName. When the base class detects the player's entering or leaving edge, execute_ applies
 * Volume and calls stopSound and then playSound on that key. loadData, saveData and getParam
 * handle the three music fields and then defer to the base versions for position, size and trigger
 * flags.
 */
using UnityEngine;
using MelbeFen.Collision;
using MelbeFen.File;
using MelbeFen.Sound;
using MelbeFen.Util;
namespace MelbeFen.Map
{
    public class BgmChangeArea : MapAreaObjBase
    {
        public string FileName { get; set; } = "";
        public int Channel { get; set; }
        public float Volume { get; set; } = 1f;


        protected override void Awake()
        {
            base.Awake();

            DebugDrawColor = new Color(0f, 1f, 0f, 0.25f);
        }


        public override void prepare()
        {
            base.prepare();

            // The key is the bare FileName and the path adds the data folder and extension, so
            // "town" loads "data/town.ogg"; execute_ plays by the same key, so the two must stay
            // in step.
            BgmMgr.instance.loadSound(FileName, "data/" + FileName + ".ogg");
        }

        public override void loadData(RawData.Node node)
        {
            // Keys not listed here are ignored and left for the base class; missing keys keep the
            // defaults above.
            foreach (var child in node.getChild())
            {
                switch (child.Name)
                {
                    case "FileName": FileName = child.getValue<string>(); break;
                    case "Channel": Channel = child.getValue<int>(); break;
                    case "Volume": Volume = child.getValue<float>(); break;
                }
            }

            base.loadData(node);
        }

        public override void saveData(ref RawData.Node node)
        {
            // Type is written first, and MapAreaObjMgr reads it back to pick which component to
            // create.
            node.addChild("Type", "BgmChangeArea");
            node.addChild("FileName", FileName);
            node.addChild("Channel", Channel);
            node.addChild("Volume", Volume);

            base.saveData(ref node);
        }

        protected override void execute_ ()
        {
            BgmMgr.instance.setVolume(Volume);
            BgmMgr.instance.stopSound(FileName);
            BgmMgr.instance.playSound(FileName);
        }

        public override Param getParam(string param, Param set_val = null)
        {
            switch (param)
            {
                case "FileName":
                    if (set_val != null) FileName = set_val.StringValue;
                    return new Param(FileName);
                case "Channel":
                    if (set_val != null) Channel = set_val.IntValue;
                    return new Param(Channel);
                case "Volume":
                    if (set_val != null) Volume = set_val.FloatValue;
                    return new Param(Volume);
            }

            return base.getParam(param, set_val);
        }
    }
}

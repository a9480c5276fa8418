/*
 * Owns the list of trigger areas on a map and moves them through their lifecycle. loadData builds
 * each area from a RawData AreaList node and registers it. initialize and prepare forward to every
 * listed area, and saveData writes them back. Each area has its own GameObject: clear destroys
 * those objects and empties the list, while remove only unlists one.
 */
using System.Collections.Generic;
using UnityEngine;

using MelbeFen.File;
using MelbeFen.Map.Tool;

namespace MelbeFen.Map
{
    public class MapAreaObjMgr
    {
        public List<MapAreaObjBase> AreaList { get; private set; } = new List<MapAreaObjBase>();

        public void initialize ()
        {
            foreach(var area in AreaList)
            {
                area.initialize();
            }
        }

        public void prepare ()
        {
            foreach (var area in AreaList)
            {
                area.prepare();
            }
        }

        public void regist (MapAreaObjBase area)
        {
            // List.Add does not check for duplicates, so an area added twice is initialized,
            // prepared and saved twice.
            AreaList.Add(area);
        }

        public void remove (MapAreaObjBase area)
        {
            AreaList.Remove(area);
        }

        public void clear ()
        {
            foreach(var area in AreaList)
            {
                GameObject.Destroy(area.gameObject);
            }
            AreaList.Clear();
        }

        public void loadData (MelbeFen.File.BinaryData data)
        {

        }

        public void saveData (ref MelbeFen.File.BinaryData data)
        {

        }

        public void loadData (MelbeFen.File.RawData data)
        {
            // Existing areas and their GameObjects are destroyed first, so loading replaces rather
            // than adds; with no AreaList node, the map ends with no areas.
            clear();

            RawData.Node node = data.findNodeByName("AreaList");

            if(node == null)
            {
                return;
            }

            foreach(var child in node.getChild())
            {
                switch(child.Name)
                {
                    case "Area":
                        // 子を見る
                        RawData.Node node_type = child.findChildByName("Type");
                        // An Area with no Type child, or with a Type outside the four names below,
                        // is skipped.
                        if (node_type == null)
                        {
                            continue;
                        }

                        MapAreaObjBase add_area = null;
                        switch (node_type.getValue<string>())
                        {
                            case "DollCreateArea":
                                add_area = new GameObject("DollCreateArea").AddComponent<DollCreateArea>();
                                break;
                            case "BgmChangeArea":
                                add_area = new GameObject("BgmChangeArea").AddComponent<BgmChangeArea>();
                                break;
                            case "MapChangeArea":
                                add_area = new GameObject("MapChangeArea").AddComponent<MapChangeArea>();
                                break;
                            case "StartPosLocatorArea":
                                add_area = new GameObject("StartPosLocatorArea").AddComponent<StartPosLocatorArea>();
                                break;
                        }

                        if(add_area == null)
                        {
                            continue;
                        }

                        // Areas loaded while the map editor exists draw their debug shape.
                        if (MapEditor.instance)
                        {
                            add_area.IsDebugDraw = true;
                        }

                        // AddComponent has already run Awake, so the loaded values overwrite
                        // Awake's defaults.
                        add_area.loadData(child);

                        regist(add_area);

                        break;
                }
            }
        }

        public void saveData (ref RawData data)
        {
            RawData.Node child = new RawData.Node("AreaList");
            data.addNode(child);

            foreach(var area in AreaList)
            {
                // Each area gets its own Area child and writes Type first through its override,
                // which is what the loader reads back.
                var node = child.addChild("Area");
                area.saveData(ref node);
            }
        }
    }
}

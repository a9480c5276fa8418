/*
 * Holds a doll motion as a keyframe table: one BaseData (Step, Skip) per keyframe and, for each
 * part, one PartData per keyframe, indexed part first, then keyframe. load fills it from a pair of
 * binary files (.motbase and .motpart), and loadRawData fills it from a RawData node tree.
 * saveRawData writes it back to such a tree. The tree stores each part value as a difference from
 * a base: either a template motion's value at the part's TemplateIndex, or fixed defaults. On
 * load, setPartDefualtValue_ sets that base before loadRawPartData_ adds the deltas; on save,
 * saveRawData subtracts the same base. addKeyFrame adds one PartData to every part list, and
 * addParts adds one list with an entry for each keyframe.
 */
using MelbeFen.File;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Logger = MelbeFen.Debug.Logger;

namespace MelbeFen.Doll.Motion
{
    public class MotionData
    {
        public string Path { get; set; }
        /// <summary>
        /// load takes it from the file name. loadRawData sets it only from a Name node and
        /// otherwise keeps the old value.
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// One entry per keyframe; its count is the keyframe count that getKeyLength returns.
        /// </summary>
        private List<BaseData> mBaseData = new List<BaseData>();
        /// <summary>
        /// The outer index is the part and the inner index the keyframe, so mPartsData[p][k] pairs
        /// with mBaseData[k].
        /// </summary>
        private List<List<PartData>> mPartsData = new List<List<PartData>>();
        /// <summary>
        /// Events keep the order they were added in; duplicate or unsorted steps are stored as
        /// given.
        /// </summary>
        public List<EventData> EventList { get; private set; } = new List<EventData>();

        public MotionData()
        {
        }

        #region パーツを操作する関数
        public void AddEvent(int step, string content)
        {
            EventList.Add(new EventData() { Step=step, Label=content } );
        }

        public void ClearEvent()
        {
            EventList.Clear();
        }

        /// <summary>
        /// Reads two binary files named name + ".motbase" and name + ".motpart". Each is a series
        /// of records: a kind byte, one or two index bytes, then a value whose width depends on the
        /// kind. Reading stops at a cEnd kind or after ByteSize passes. Lists grow as needed to
        /// reach the indexes read, so records may arrive in any order.
        /// </summary>
        public void load(string name, MotionData template_data = null)
        {
            Path = name;
            Name = System.IO.Path.GetFileNameWithoutExtension(name);

            BinaryData data = new BinaryData(name + ".motbase");

            // The first two bytes are read and discarded before the records start.
            data.readUnSigned2byte();
            int max_size = data.ByteSize;
            for (int i = 0; i < max_size; ++i)
            {
                BaseKind kind = (BaseKind)data.readUnSigned1byte();
                if (kind == BaseKind.cEnd)
                {
                    break;
                }

                // For example, a record for keyframe 3 on an empty list first adds four BaseData
                // entries (0 to 3), then writes to entry 3.
                int index = data.readUnSigned1byte();
                while ((index + 1) > mBaseData.Count)
                {
                    mBaseData.Add(new BaseData());
                }

                BaseData d = mBaseData[index];
                switch (kind)
                {
                    case BaseKind.cStep:
                        d.Step = data.readUnSigned2byte();
                        break;
                    case BaseKind.cSkip:
                        d.Skip = data.readUnSigned1byte();
                        break;
                    default:
                        break;
                }
            }

            data = new BinaryData(name + ".motpart");

            data.readUnSigned2byte();
            max_size = data.ByteSize;
            for (int i = 0; i < max_size; ++i)
            {
                PartKind kind = (PartKind)data.readUnSigned1byte();
                if (kind == PartKind.cEnd)
                {
                    break;
                }

                int parts_index = data.readUnSigned1byte();
                while ((parts_index + 1) > mPartsData.Count)
                {
                    mPartsData.Add(new List<PartData>());
                }
                // Each part's keyframe list is padded only as far as that part's own records
                // reach.
                int keyframe_index = data.readUnSigned1byte();
                while ((keyframe_index + 1) > mPartsData[parts_index].Count)
                {
                    mPartsData[parts_index].Add(new PartData());
                }

                PartData d = mPartsData[parts_index][keyframe_index];
                switch (kind)
                {
                    case PartKind.cPosx:
                        d.Offset.x = data.readSigned2byte();
                        break;
                    case PartKind.cPosy:
                        d.Offset.y = data.readSigned2byte();
                        break;
                    case PartKind.cAngle:
                        d.Angle = data.readSigned2byte();
                        break;
                    case PartKind.cOrder:
                        d.Order = data.readSigned2byte();
                        break;
                    case PartKind.cScaleX1:
                        // Scales are stored as signed 16-bit hundredths: a stored 150 becomes 1.5
                        // and -100 becomes -1.
                        d.ScaleLT.x = (float)data.readSigned2byte() / 100;
                        break;
                    case PartKind.cScaleY1:
                        d.ScaleLT.y = (float)data.readSigned2byte() / 100;
                        break;
                    case PartKind.cScaleX2:
                        d.ScaleRT.x = (float)data.readSigned2byte() / 100;
                        break;
                    case PartKind.cScaleY2:
                        d.ScaleRT.y = (float)data.readSigned2byte() / 100;
                        break;
                    case PartKind.cScaleX3:
                        d.ScaleLB.x = (float)data.readSigned2byte() / 100;
                        break;
                    case PartKind.cScaleY3:
                        d.ScaleLB.y = (float)data.readSigned2byte() / 100;
                        break;
                    case PartKind.cScaleX4:
                        d.ScaleRB.x = (float)data.readSigned2byte() / 100;
                        break;
                    case PartKind.cScaleY4:
                        d.ScaleRB.y = (float)data.readSigned2byte() / 100;
                        break;
                    // Kinds not kept in PartData are still read so the stream stays aligned on the
                    // next record. Their read width must match the file even though the value is
                    // dropped.
                    case PartKind.cScaleAccuracy:
                        data.readSigned1byte();
                        break;
                    case PartKind.cAnimInd:
                        d.Index = data.readSigned1byte();
                        break;
                    case PartKind.cAnimSpd:
                        data.readSigned1byte();
                        break;
                    case PartKind.cBlur:
                        data.readUnSigned1byte();
                        break;
                    case PartKind.cIsRagDoll:
                        d.IsRagDoll = (data.readUnSigned1byte() != 0);
                        break;
                    case PartKind.cRagDollAngMin:
                        data.readSigned2byte();
                        break;
                    case PartKind.cRagDollAngMax:
                        data.readSigned2byte();
                        break;
                    case PartKind.cRagDollAngMinHard:
                        data.readSigned2byte();
                        break;
                    case PartKind.cRagDollAngMaxHard:
                        data.readSigned2byte();
                        break;
                    case PartKind.cRagDollDump:
                        data.readUnSigned1byte();
                        break;
                    case PartKind.cRagDollFric:
                        data.readUnSigned1byte();
                        break;
                    case PartKind.cRagDollNormal:
                        d.RagDollGravDir = data.readSigned2byte();
                        break;
                    case PartKind.cRagDollGrav:
                        data.readUnSigned2byte();
                        break;
                    case PartKind.cRagDollLen:
                        data.readUnSigned2byte();
                        break;
                    case PartKind.cIsApplyTemplate:
                        data.readUnSigned1byte();
                        break;
                    default:
                        break;
                }
            }

            // Frip is not in the binary format, so every loaded keyframe gets (1,1).
            foreach (List<PartData> parts in mPartsData)
            {
                foreach (PartData v in parts)
                {
                    v.Frip = Vector2.one;
                }
            }
        }

        /// <summary>
        /// The numeric values are the record tags in the .motbase file; 0xff ends the stream.
        /// </summary>
        enum BaseKind
        {
            cStep,
            cSkip,
            cEnd = 0xff
        };
        /// <summary>
        /// Each name's value is its tag byte in .motpart, numbered by declaration order from 0.
        /// Inserting or reordering names changes which tag maps to which field; cEnd stays at 0xff.
        /// </summary>
        enum PartKind
        {
            cPosx,
            cPosy,
            cAngle,
            cOrder,
            cScaleX1,
            cScaleY1,
            cScaleX2,
            cScaleY2,
            cScaleX3,
            cScaleY3,
            cScaleX4,
            cScaleY4,
            cScaleAccuracy,
            cAnimInd,
            cAnimSpd,
            cBlur,
            cIsRagDoll,
            cRagDollAngMin,
            cRagDollAngMax,
            cRagDollDump,
            cRagDollFric,
            cRagDollNormal,
            cRagDollGrav,
            cRagDollAngMinHard,
            cRagDollAngMaxHard,
            cRagDollLen,
            cIsApplyTemplate,
            cEnd = 0xff
        };

        /// <summary>
        /// Walks the top-level nodes in file order and acts on each one by name; unknown names are
        /// ignored. PartsNum must come before KeyFrameNum, which fills every part list, and both
        /// must come before KeyFrameData; saveRawData writes them in that order. Any exception
        /// stops the walk at that node and is logged to Logger and the Unity console. Whatever was
        /// already loaded stays in place.
        /// </summary>
        public void loadRawData( RawData data, DollObject owner, MotionData template_data= null )
        {
            Path = data.Path;
            try
            {
                foreach ( var node in data.getNode() )
                {
                    switch (node.Name)
                    {
                        case "Version":
                            Logger.AddLog("MotionData", "バージョン: " + node.getValue<string>());
                            break;
                        case "Name":
                            Name = node.getValue<string>();
                            Logger.AddLog("MotionData", "Name: " + Name);
                            break;
                        // Without a template the motion still loads, but every part value is read
                        // as a delta from the fixed defaults.
                        case "TemplateData":
                            if (template_data == null)
                            {
                                Logger.AddLog("MotionData", "テンプレート[" + node.getValue<string>() + "]が必要なモーションですがテンプレートが指定されていません");
                            }
                            break;
                        case "PartsNum":
                            {
                                int motion_max = node.getValue<int>();
                                int parts_num = owner.getPartsNum();

                                //モーションをクリア
                                mPartsData.Clear();

                                // Sized to the larger count so that every part of the owner has a
                                // list even when the file lists fewer parts: a file count of 10
                                // and 12 owner parts give 12 lists.
                                int max_parts = Mathf.Max(motion_max, parts_num);
                                for ( int i= 0; i< max_parts; ++ i )
                                {
                                    mPartsData.Add(new List<PartData>());
                                }
                            }
                            break;
                        case "KeyFrameNum":
                            {
                                int max_keyframe = node.getValue<int>();
                                mBaseData.Clear();
                                foreach ( var parts in mPartsData )
                                {
                                    parts.Clear();
                                }
                                // Each new keyframe is filled from the template's keyframe 0 or
                                // from the fixed defaults, so parts missing from a later
                                // KeyFrameData still hold a base value.
                                for (int i = 0; i < max_keyframe; ++i)
                                {
                                    addKeyFrame(false, template_data);
                                }
                            }
                            break;
                        case "EventList":
                            ClearEvent();
                            foreach ( var child in node.getChild() )
                            {
                                // An Event with no Step child is stored at step -1; one with no
                                // Content child gets an empty label.
                                int event_step = -1;
                                string event_content = "";

                                foreach ( var child2 in child.getChild() )
                                {
                                    switch (child2.Name)
                                    {
                                        case "Content":
                                            event_content = child2.getValue<string>();
                                            break;
                                        case "Step":
                                            event_step = child2.getValue<int>();
                                            break;
                                    }
                                }

                                AddEvent(event_step, event_content);
                            }
                            break;
                        case "KeyFrameData":
                            {
                                //キーフレーム
                                int current_key = -1;
                                // Index must come before Step, Skip and Parts inside a
                                // KeyFrameData. While current_key is still -1, the list access
                                // throws and the catch below ends the load.
                                foreach (var child in node.getChild())
                                {
                                    switch (child.Name)
                                    {
                                        case "Index":
                                            {
                                                current_key = child.getValue<int>();
                                            }
                                            break;
                                        case "Step":
                                            {
                                                mBaseData[current_key].Step = child.getValue<int>();
                                            }
                                            break;
                                        case "Skip":
                                            {
                                                mBaseData[current_key].Skip = child.getValue<int>();
                                            }
                                            break;
                                        case "Parts":
                                            {
                                                //パーツレベルの処理
                                                //パーツのデータをキャッシュする
                                                Dictionary<string, int> cached_parts = new Dictionary<string, int>();
                                                // cached_parts records every part name listed in
                                                // this keyframe, found or not, so the fill pass
                                                // below can skip those parts and look up ancestors.
                                                foreach ( var part in child.getChild() )
                                                {
                                                    int current_parts = -1;
                                                    string parts_name = part.getValue<string>();
                                                    if (parts_name != null)
                                                    {
                                                        // Names the owner does not know give a negative
                                                        // index and are skipped below.
                                                        current_parts = owner.searchPartIndex(parts_name);
                                                        cached_parts[parts_name] = current_parts;
                                                    }
                                                    if (current_parts >= 0)
                                                    {
                                                        loadRawPartData_(current_parts, current_key, part, template_data);
                                                    }
                                                }

                                                // With a template, parts absent from this keyframe
                                                // take the template's values at the TemplateIndex of
                                                // their nearest listed ancestor. For example, an
                                                // unlisted hand whose arm was listed with
                                                // TemplateIndex 2 is reset to the template's
                                                // keyframe 2 values for the hand. A part with no
                                                // listed ancestor keeps the values it already had.
                                                if (template_data != null)
                                                {
                                                    //読み込んでいないパーツのデータを補てんする
                                                    foreach (var v in owner.PartsList)
                                                    {
                                                        if (!cached_parts.ContainsKey(v.name))
                                                        {
                                                            var parent = v.Parent;
                                                            while (parent != null)
                                                            {
                                                                if (cached_parts.ContainsKey(parent.name))
                                                                {
                                                                    int parent_parts_index = cached_parts[parent.name];

                                                                    var t_index = mPartsData[parent_parts_index][current_key].TemplateIndex;
                                                                    var index = owner.searchPartIndex(v.name);

                                                                    setPartDefualtValue_(index, current_key, template_data, t_index);
                                                                    break;
                                                                }

                                                                // Stops on a part whose Parent is itself, which
                                                                // would otherwise repeat the same step forever.
                                                                if (parent == parent.Parent)
                                                                {
                                                                    Logger.AddLog(Name, "Parent Loop: " + v.name);
                                                                    break;
                                                                }

                                                                parent = parent.Parent;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch ( Exception e)
            {
                Logger.AddLog("MotionData", e);
                UnityEngine.Debug.Log(e);
            }
        }

        /// <summary>
        /// Overwrites every stored field except TemplateIndex of the existing PartData at
        /// [part_index][keyframe]; that entry must already exist, and t refers to it, so the list
        /// entry changes. When the template has this part, values come from the template's keyframe
        /// template_index modulo its keyframe count: with 4 template keyframes, index 6 reads
        /// keyframe 2. The template then needs at least one keyframe, or the modulo divides by
        /// zero. Otherwise fixed defaults apply: zero index, angle, order and offset, gravity
        /// direction -90, unit scales and Frip, and no rag doll.
        /// </summary>
        void setPartDefualtValue_(int part_index, int keyframe, MotionData template_data= null, int template_index = 0)
        {
            var t = mPartsData[part_index][keyframe];

            if (template_data != null && part_index < template_data.getPartsNum())
            {
                var num = template_data.getKeyLength();
                template_index = template_index % num;
                t.Index = template_data.getIndex(part_index, template_index);
                t.Angle = template_data.getAngle(part_index, template_index);
                t.Order = template_data.getOrder(part_index, template_index);
                t.RagDollGravDir = template_data.getRagDollGravDir(part_index, template_index);
                t.Offset = template_data.getOffset(part_index, template_index);
                t.ScaleLT = template_data.getScaleLT(part_index, template_index);
                t.ScaleRT = template_data.getScaleRT(part_index, template_index);
                t.ScaleLB = template_data.getScaleLB(part_index, template_index);
                t.ScaleRB = template_data.getScaleRB(part_index, template_index);
                t.Frip = template_data.getFrip(part_index, template_index);
                t.IsRagDoll = template_data.isRagDoll(part_index, template_index);
            }
            else
            {
                t.Index = 0;
                t.Angle = 0;
                t.Order = 0;
                t.RagDollGravDir = -90;
                t.Offset = Vector2.zero;
                t.ScaleLT = Vector2.one;
                t.ScaleRT = Vector2.one;
                t.ScaleLB = Vector2.one;
                t.ScaleRB = Vector2.one;
                t.Frip = Vector2.one;
                t.IsRagDoll = false;
            }
        }

        /// <summary>
        /// Resets the part to its base, then applies the node's children as offsets from that base,
        /// undoing saveRawData's subtraction. The TemplateIndex child is found before the reset
        /// because it picks the template keyframe used as the base. Example: a template angle of 30
        /// and a stored Angle of 15 give 45; with no Angle child the value stays 30.
        /// </summary>
        void loadRawPartData_(int part_index, int keyframe, RawData.Node node, MotionData template_data= null )
        {
            if (template_data != null)
            {
                int templ_index = 0;
                foreach (var child in node.getChild())
                {
                    if (child.Name == "TemplateIndex")
                    {
                        templ_index = child.getValue<int>();
                        break;
                    }
                }

                setPartDefualtValue_(part_index, keyframe, template_data, templ_index);
            }
            else
            {
                setPartDefualtValue_(part_index, keyframe);
            }

            var value = mPartsData[part_index][keyframe];

            foreach (var terminal in node.getChild())
            {
                switch (terminal.Name)
                {
                    case "TemplateIndex":
                        value.TemplateIndex = terminal.getValue<int>();
                        break;
                    case "Index":
                        value.Index += terminal.getValue<int>();
                        break;
                    case "Angle":
                        value.Angle += terminal.getValue<float>();
                        break;
                    case "Order":
                        value.Order += terminal.getValue<int>();
                        break;
                    case "RagDollGravDir":
                        value.RagDollGravDir += terminal.getValue<float>();
                        break;
                    case "Offset":
                        value.Offset += terminal.getValue<Vector2>();
                        break;
                    case "Frip":
                        value.Frip += terminal.getValue<Vector2>();
                        break;
                    case "ScaleLT":
                        value.ScaleLT += terminal.getValue<Vector2>();
                        break;
                    case "ScaleRT":
                        value.ScaleRT += terminal.getValue<Vector2>();
                        break;
                    case "ScaleLB":
                        value.ScaleLB += terminal.getValue<Vector2>();
                        break;
                    case "ScaleRB":
                        value.ScaleRB += terminal.getValue<Vector2>();
                        break;
                    // A bool cannot be a difference, so IsRagDoll replaces the base value.
                    case "IsRagDoll":
                        value.IsRagDoll = terminal.getValue<bool>();
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the difference from the base, or nothing when the two are equal. Unity's Vector2
        /// inequality treats nearly equal vectors as equal, so very small changes are not written.
        /// </summary>
        void saveRawPartData_(ref RawData.Node node, string name, Vector2 value, Vector2 def_value)
        {
            if (value != def_value)
            {
                node.addChild(name, value - def_value);
            }
        }

        void saveRawPartData_(ref RawData.Node node, string name, int value, int def_value)
        {
            if (value != def_value)
            {
                node.addChild(name, value - def_value);
            }
        }

        /// <summary>
        /// Uses exact float comparison, so any difference, however small, is written.
        /// </summary>
        void saveRawPartData_(ref RawData.Node node, string name, float value, float def_value)
        {
            if (value != def_value)
            {
                node.addChild(name, value - def_value);
            }
        }

        /// <summary>
        /// Stores the value itself, since load assigns IsRagDoll rather than adding to it.
        /// </summary>
        void saveRawPartData_(ref RawData.Node node, string name, bool value, bool def_value)
        {
            if (value != def_value)
            {
                node.addChild(name, value);
            }
        }

        /// <summary>
        /// Builds a RawData tree and saves it to path: the header nodes in the order loadRawData
        /// needs, then one KeyFrameData per keyframe. Part values are saved as differences from the
        /// same base that loadRawPartData_ rebuilds, so the template passed here should be the one
        /// passed when loading. Parts are written by position under the owner's part names, so
        /// mPartsData indexes must line up with owner.getPart.
        /// </summary>
        public void saveRawData( string path, DollObject owner , MotionData template_data=null )
        {
            RawData file = new RawData();

            //データのバージョンを記載（現状は1.0.0）
            var version = new RawData.Node("Version");
            version.setValue("1.0.0");
            file.addNode(version);

            var name = new RawData.Node("Name");
            name.setValue(Name);
            file.addNode(name);

            if (template_data != null)
            {
                var template_node = new RawData.Node("TemplateData");
                template_node.setValue(template_data.Name);
                file.addNode(template_node);
            }

            var parts_num = new RawData.Node("PartsNum");
            // Writes the motion's own part count; on load it is raised to the owner's count if
            // that is larger.
            parts_num.setValue(mPartsData.Count);
            file.addNode(parts_num);

            var keyframe_num = new RawData.Node("KeyFrameNum");
            keyframe_num.setValue(mBaseData.Count);
            file.addNode(keyframe_num);

            // Left out when empty; loading such a file then leaves EventList as it was.
            if (EventList.Count > 0)
            {
                var event_list = new RawData.Node("EventList");
                foreach (var ev in EventList)
                {
                    var event_data = new RawData.Node("Event");

                    event_data.addChild("Step", ev.Step);
                    event_data.addChild("Content", ev.Label);

                    event_list.addChild(event_data);
                }

                file.addNode(event_list);
            }

            int current_key = 0;
            foreach (var keyframe in mBaseData)
            {
                var key_node = new RawData.Node("KeyFrameData");
                // Index, Step and Skip are always written, so every keyframe node has children and
                // is always added below.
                key_node.addChild("Index", current_key);
                key_node.addChild("Step", keyframe.Step);
                key_node.addChild("Skip", keyframe.Skip);

                var part_data_table = new RawData.Node("Parts");
                int current_parts = 0;
                foreach (var parts in mPartsData)
                {
                    // Motion parts beyond the owner's part count are not saved.
                    if (owner.getPartsNum() <= current_parts)
                    {
                        break;
                    }

                    // Every part list must hold an entry for each keyframe, or this indexing
                    // throws.
                    var data = parts[current_key];
                    var part_node = new RawData.Node("Part");
                    part_node.setValue(owner.getPart(current_parts).name);
                    int templ_index = data.TemplateIndex;
                    // Zero is the value load assumes when TemplateIndex is absent, so zero is not
                    // written.
                    if (templ_index != 0)
                    {
                        part_node.addChild("TemplateIndex", templ_index);
                    }

                    PartData def_value = null;
                    //テンプレート値の読み込み
                    // Parts beyond the template's count keep the plain defaults, as on load.
                    if (template_data != null && current_parts < template_data.getPartsNum())
                    {
                        var num = template_data.getKeyLength();
                        // This uses the same modulo as setPartDefualtValue_, so the base read here
                        // matches the one load rebuilds. For example, an Angle of 45 over a
                        // template angle of 30 is written as 15.
                        def_value = template_data.mPartsData[current_parts][templ_index % num];
                    }

                    saveRawPartData_(ref part_node, "Index", data.Index, def_value != null ? def_value.Index : 0);
                    saveRawPartData_(ref part_node, "Angle", data.Angle, def_value != null ? def_value.Angle : 0);
                    saveRawPartData_(ref part_node, "Order", data.Order, def_value != null ? def_value.Order : 0);
                    saveRawPartData_(ref part_node, "RagDollGravDir", data.RagDollGravDir, def_value != null ? def_value.RagDollGravDir : -90);
                    saveRawPartData_(ref part_node, "Offset", data.Offset, def_value != null ? def_value.Offset : Vector2.zero);
                    saveRawPartData_(ref part_node, "ScaleLT", data.ScaleLT, def_value != null ? def_value.ScaleLT : Vector2.one);
                    saveRawPartData_(ref part_node, "ScaleRT", data.ScaleRT, def_value != null ? def_value.ScaleRT : Vector2.one);
                    saveRawPartData_(ref part_node, "ScaleLB", data.ScaleLB, def_value != null ? def_value.ScaleLB : Vector2.one);
                    saveRawPartData_(ref part_node, "ScaleRB", data.ScaleRB, def_value != null ? def_value.ScaleRB : Vector2.one);
                    saveRawPartData_(ref part_node, "Frip", data.Frip, def_value != null ? def_value.Frip : Vector2.one);
                    saveRawPartData_(ref part_node, "IsRagDoll", data.IsRagDoll, def_value != null ? def_value.IsRagDoll : false);

                    // A part equal to its base writes nothing. With a template it is still
                    // listed, or load would fill it from its parent's template index.
                    if ( part_node.getChildNum() > 0 || template_data != null)
                    {
                        part_data_table.addChild(part_node);
                    }

                    ++current_parts;
                }

                // A keyframe where no part differs from its base, and no template is given, gets
                // no Parts node.
                if ( part_data_table.getChildNum() > 0)
                {
                    key_node.addChild(part_data_table);
                }

                if ( key_node.getChildNum() > 0 )
                {
                    file.addNode(key_node);
                }

                ++current_key;
            }

            file.save(path);
        }

        #endregion

        /// <summary>
        /// Appends one part list with a PartData for each existing keyframe. Each entry is filled
        /// from the template's keyframe 0 when the template has this part index, otherwise from the
        /// fixed defaults. With no keyframes yet, the new list stays empty.
        /// </summary>
        public void addParts( MotionData template_data = null )
        {
            var new_data = new List<PartData>();
            mPartsData.Add(new_data);
            int parts_data_index = mPartsData.Count - 1;

            int current_base_key = 0;
            foreach (var v in mBaseData)
            {
                var partData = new PartData();
                new_data.Add(partData);

                if (template_data != null && parts_data_index < template_data.getPartsNum())
                {
                    setPartDefualtValue_(parts_data_index, current_base_key, template_data);
                }
                else
                {
                    setPartDefualtValue_(parts_data_index, current_base_key);

                    //メッシュいんの時はScaleを１にしておく（初期設置で楽するため）
                    partData.ScaleLT = Vector2.one;
                    partData.ScaleRT = Vector2.one;
                    partData.ScaleLB = Vector2.one;
                    partData.ScaleRB = Vector2.one;
                    partData.Frip = Vector2.one;
                }

                ++current_base_key;
            }
        }

        /// <summary>
        /// Appends one keyframe and a matching PartData to every part list. Each new PartData is
        /// filled from the template's keyframe 0 or from the fixed defaults.
        /// </summary>
        public void addKeyFrame(bool is_set_step, MotionData template_data)
        {
            var kf = new BaseData();
            mBaseData.Add(kf);
            int key_index_num = mBaseData.Count - 1;

            // With is_set_step, the new Step is one past the previous keyframe's: 12 becomes 13.
            // This needs at least one keyframe already present. Otherwise Step keeps the BaseData
            // default.
            if (is_set_step)
            {
                int prev_step = mBaseData[key_index_num - 1].Step;
                kf.Step = prev_step + 1;
            }
            int parts_num = 0;
            foreach (var v in mPartsData)
            {
                mPartsData[parts_num].Add(new PartData());

                setPartDefualtValue_(parts_num, key_index_num, template_data, 0);
                ++parts_num;
            }
        }

        public bool isValid()
        {
            // Needs at least two keyframes and one part, so a single-keyframe motion is not valid.
            return getKeyLength() > 1 && getPartsNum() > 0;
        }

        public int getPartsNum()
        {
            return mPartsData.Count;
        }

        public int getKeyLength()
        {
            return mBaseData.Count;
        }


        /// <summary>
        /// Accessors take the keyframe index, and part accessors take the part first, then the
        /// keyframe. Out-of-range indexes throw from the list indexer.
        /// </summary>
        public int getStep(int key) { return mBaseData[key].Step; }
        public int getSkip(int key) { return mBaseData[key].Skip; }
        public float getAngle(int part, int key) { return mPartsData[part][key].Angle; }
        public Vector2 getOffset(int part, int key) { return mPartsData[part][key].Offset; }
        public Vector2 getFrip(int part, int key) { return mPartsData[part][key].Frip; }
        public int getOrder(int part, int key) { return mPartsData[part][key].Order; }
        public int getIndex(int part, int key) { return mPartsData[part][key].Index; }
        public int getTemplateIndex(int part, int key) { return mPartsData[part][key].TemplateIndex; }
        public Vector2 getScaleLT(int part, int key) { return mPartsData[part][key].ScaleLT; }
        public Vector2 getScaleRT(int part, int key) { return mPartsData[part][key].ScaleRT; }
        public Vector2 getScaleLB(int part, int key) { return mPartsData[part][key].ScaleLB; }
        public Vector2 getScaleRB(int part, int key) { return mPartsData[part][key].ScaleRB; }
        public bool isRagDoll(int part, int key) { return mPartsData[part][key].IsRagDoll; }
        public float getRagDollGravDir(int part, int key) { return mPartsData[part][key].RagDollGravDir; }

        /// <summary>
        /// Setters take the value first, then the indexes, and change one field of one entry
        /// without touching other keyframes or parts.
        /// </summary>
        public void setStep(int value, int key) { mBaseData[key].Step = value; }
        public void setSkip(int value, int key) { mBaseData[key].Skip = value; }
        public void setAngle(float value, int part, int key) { mPartsData[part][key].Angle = value; }
        public void setOffset(Vector2 value, int part, int key) { mPartsData[part][key].Offset = value; }
        public void setFrip(Vector2 value, int part, int key) { mPartsData[part][key].Frip = value; }
        public void setOrder(int value, int part, int key) { mPartsData[part][key].Order = value; }
        public void setIndex(int value, int part, int key) { mPartsData[part][key].Index = value; }
        public void setTemplateIndex(int value, int part, int key) { mPartsData[part][key].TemplateIndex = value; }

        public void setScaleLT(Vector2 value, int part, int key) { mPartsData[part][key].ScaleLT = value; }
        public void setScaleRT(Vector2 value, int part, int key) { mPartsData[part][key].ScaleRT = value; }
        public void setScaleLB(Vector2 value, int part, int key) { mPartsData[part][key].ScaleLB = value; }
        public void setScaleRB(Vector2 value, int part, int key) { mPartsData[part][key].ScaleRB = value; }
        public void setIsRagDoll(bool value, int part, int key) { mPartsData[part][key].IsRagDoll = value; }
        public void setRagDollGravDir(float value, int part, int key) { mPartsData[part][key].RagDollGravDir = value; }

    }
}

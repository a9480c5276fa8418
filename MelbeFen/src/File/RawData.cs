/*
 * Keeps a list of named node trees, where each node has an optional typed value and ordered
 * children, and converts them to and from XML. load walks every element under each top-level XML
 * node and turns it, with its attributes and nested elements, into a Node tree appended to mNode.
 * save writes each top-level Node under a new root element. A value keeps the generic type it was
 * set with, and that type decides how it is split into Value..Value4 attributes and which Type tag
 * is written, which load then uses to rebuild it. Failures are logged through Logger rather than
 * thrown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using Logger = MelbeFen.Debug.Logger;

namespace MelbeFen.File
{
    public class RawData
    {
        public class Node
        {
            public string Name { get; private set; } = "";
            private List<RawData.Node> mChild = new List<RawData.Node>();
            /// <summary>
            /// Boxed value plus the type argument it was set with. mValueType stays null until
            /// setValue is called, which marks the node as having no value.
            /// </summary>
            object mValue; 
            Type mValueType;

            public Node(string name)
            {
                Name = name;
            }

            /// <summary>
            /// The generic parameter is named Type, so here typeof(Type) is the caller's type
            /// argument, not System.Type. The recorded type is the static argument, so
            /// setValue&lt;object&gt;(someVector) is later written as plain text with no Type
            /// attribute.
            /// </summary>
            public void setValue<Type>(Type value)
            {
                mValueType = typeof(Type);
                mValue = value;
                
            }
            /// <summary>
            /// Unboxes the stored value to the requested type. It returns the default when no value
            /// was set or the value is null. A mismatch logs a CastError and also returns the
            /// default: setValue&lt;int&gt;(3) then getValue&lt;float&gt;() gives 0f, because a
            /// boxed int cannot be unboxed as float.
            /// </summary>
            public Type getValue<Type>( )
            {
                if (mValueType == null) return default(Type);

                Type ret = default(Type);
                if (mValue != null)
                {
                    try
                    {
                        ret = (Type)mValue;
                    }
                    catch
                    {
                        Logger.AddLog("RawData", "CastError: [" + Name + "] " + mValue.ToString() + " is not " + mValueType.ToString());
                    }
                }  
                return ret;
            }
            /// <summary>
            /// Linear search that returns the first child with that name, or null. Duplicate names
            /// are allowed, so later ones are unreachable here.
            /// </summary>
            public RawData.Node findChildByName(string name)
            {
                foreach (var child in getChild())
                {
                    if (child.Name == name) return child;
                }
                return null;
            }

            /// <summary>
            /// Returns the live list, so callers can add or remove children directly.
            /// </summary>
            public List<RawData.Node>getChild()
            {
                return mChild;
            }
            public int getChildNum()
            {
                return mChild.Count;
            }

            public void addChild(RawData.Node node)
            {
                mChild.Add(node);
            }
            public RawData.Node addChild(string name)
            {
                Node node = new Node(name);
                mChild.Add(node);
                return node;
            }
            public RawData.Node addChild<Type>(string name, Type value)
            {
                Node node = new Node(name);
                node.setValue<Type>(value);
                mChild.Add(node);
                return node;
            }
            /// <summary>
            /// Writes this node as an element under parent_elem, then its children depth-first
            /// beneath that element, keeping child order.
            /// </summary>
            public void output(ref XmlElement parent_elem, ref XmlDocument doc)
            {
                XmlElement elem = addElement_(ref parent_elem, ref doc, Name, mValue);

                foreach(var child in mChild)
                {
                    child.output(ref elem, ref doc);
                }
            }
            /// <summary>
            /// Vectors and Color are split into Value..Value4 attributes. Any other type is written
            /// with ToString, so float text depends on the current culture. A null value writes no
            /// Value attribute and loads back as null.
            /// </summary>
            private XmlElement addElement_(ref XmlElement parent_elem, ref XmlDocument doc, string name, object value)
            {
                XmlElement ret = doc.CreateElement(name);

                // A node never given a value gets a bare element with no attributes, which loads
                // back as a node without a value.
                if (mValueType != null)
                {
                    if (mValueType == typeof(Vector2))
                    {
                        Vector2 val = (Vector2)value;
                        addAttribute_(ref ret, ref doc, "Value", val.x);
                        addAttribute_(ref ret, ref doc, "Value2", val.y);
                    }
                    else if(mValueType == typeof(Vector3))
                    {
                        Vector3 val = (Vector3)value;
                        addAttribute_(ref ret, ref doc, "Value", val.x);
                        addAttribute_(ref ret, ref doc, "Value2", val.y);
                        addAttribute_(ref ret, ref doc, "Value3", val.z);
                    }
                    else if (mValueType == typeof(Vector4))
                    {
                        Vector4 val = (Vector4)value;
                        addAttribute_(ref ret, ref doc, "Value", val.x);
                        addAttribute_(ref ret, ref doc, "Value2", val.y);
                        addAttribute_(ref ret, ref doc, "Value3", val.z);
                        addAttribute_(ref ret, ref doc, "Value4", val.w);
                    }
                    else if( mValueType == typeof(Color))
                    {
                        Color val = (Color)value;
                        addAttribute_(ref ret, ref doc, "Value", val.r);
                        addAttribute_(ref ret, ref doc, "Value2", val.g);
                        addAttribute_(ref ret, ref doc, "Value3", val.b);
                        addAttribute_(ref ret, ref doc, "Value4", val.a);
                    }
                    else if (value != null)
                    {
                        addAttribute_(ref ret, ref doc, "Value", value);
                    }

                    // Tags only these eight types. Any other recorded type gets its Value text but
                    // no Type attribute, so load leaves that node without a value.
                    switch (mValueType.ToString())
                    {
                        case "UnityEngine.Color":
                            addAttribute_(ref ret, ref doc, "Type", "Color");
                            break;
                        case "UnityEngine.Vector4":
                            addAttribute_(ref ret, ref doc, "Type", "Vec4");
                            break;
                        case "UnityEngine.Vector3":
                            addAttribute_(ref ret, ref doc, "Type", "Vec3");
                            break;
                        case "UnityEngine.Vector2":
                            addAttribute_(ref ret, ref doc, "Type", "Vec2");
                            break;
                        case "System.Int32":
                            addAttribute_(ref ret, ref doc, "Type", "Int32");
                            break;
                        case "System.Single":
                            addAttribute_(ref ret, ref doc, "Type", "Float");
                            break;
                        case "System.Boolean":
                            addAttribute_(ref ret, ref doc, "Type", "Bool");
                            break;
                        case "System.String":
                            addAttribute_(ref ret, ref doc, "Type", "String");
                            break;
                    }
                }
                

                parent_elem.AppendChild(ret);
                return ret;
            }
            private XmlAttribute addAttribute_(ref XmlElement elem, ref XmlDocument doc, string name, object value)
            {
                XmlAttribute ret = doc.CreateAttribute(name);
                // Uses ToString, so bools become True or False, which is the exact text loadNode_
                // compares against.
                ret.Value = value.ToString();
                elem.Attributes.Append(ret);
                return ret;
            }
        }

        /// <summary>
        /// Set at the start of load, even when loading then fails.
        /// </summary>
        public string Path { get; private set; }

        private List<Node> mNode = new List<Node>();

        public void addNode(RawData.Node node)
        {
            mNode.Add(node);
        }
        public List<RawData.Node> getNode()
        {
            return mNode;
        }

        public RawData.Node findNodeByName(string name)
        {
            foreach(var node in getNode())
            {
                if (node.Name == name) return node;
            }
            return null;
        }

        /// <summary>
        /// Adds to any nodes already held rather than replacing them. A file that fails to parse is
        /// logged and ends the load early. An exception while building nodes, such as float.Parse
        /// on a Vec3 with no Value2, is caught by the outer handler, and nodes added before it stay
        /// in place.
        /// </summary>
        public void load(string path)
        {
            try
            {
                Path = path;
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the document from fetching external entities or DTDs while
                // loading.
                doc.XmlResolver = null;
                try
                {
                    doc.Load(path);
                }
                catch (Exception e)
                {
                    Logger.AddLog("RawData", "Failed Load XmlDocument");
                    Logger.AddLog("RawData", "LoadError : " + e.ToString());
                    Logger.AddLog("RawData", path);
                    return;
                }
                // doc.ChildNodes holds the declaration and the document element. Only their
                // children become top-level nodes, so the document element's own name and
                // attributes are dropped.
                foreach (XmlNode root_node in doc.ChildNodes)
                {
                    foreach (XmlNode node in root_node.ChildNodes)
                    {
                        Node parent = null;
                        loadNode_(ref parent, node);
                    }
                }
            }
            catch(Exception e)
            {
                Logger.AddLog("RawData", "LoadError : " + e.ToString());
                Logger.AddLog("RawData", path);
            }
            
        }
        /// <summary>
        /// Builds a Node from one element and attaches it to parent, or to the top-level list when
        /// parent is null. It then recurses into the element's children with the new node as their
        /// parent.
        /// </summary>
        private void loadNode_(ref RawData.Node parent, XmlNode node)
        {
            // Comments, text and other non-element nodes carry no data and are skipped.
            if (node.NodeType != XmlNodeType.Element) return;
            Node new_node = new Node(node.Name);
            string value = null;
            string value2 = null;
            string value3 = null;
            string value4 = null;
            foreach (XmlAttribute attr in node.Attributes)
            {
                switch (attr.Name)
                {
                    case "Value":
                        value = attr.Value;
                        break;
                    case "Value2":
                        value2 = attr.Value;
                        break;
                    case "Value3":
                        value3 = attr.Value;
                        break;
                    case "Value4":
                        value4 = attr.Value;
                        break;
                    // Values are parsed when the Type attribute is reached, using only the Value
                    // attributes seen before it. save writes Type last, but if Type comes first,
                    // value is still null and the node gets no value.
                    case "Type":
                        if (value == null) break;
                        // Accepts both the short tags save writes and full .NET type names. An
                        // unknown tag leaves the node without a value.
                        switch (attr.Value)
                        {
                            case "Color":
                                { 
                                    float v0 = float.Parse(value);
                                    float v1 = float.Parse(value2);
                                    float v2 = float.Parse(value3);
                                    float v3 = float.Parse(value4);
                                    new_node.setValue(new Color(v0, v1, v2, v3));
                                }
                                break;

                            case "Vec4":
                            case "UnityEngine.Vector4":
                                {
                                    float v0 = float.Parse(value);
                                    float v1 = float.Parse(value2);
                                    float v2 = float.Parse(value3);
                                    float v3 = float.Parse(value4);
                                    new_node.setValue<Vector4>(new Vector4(v0, v1, v2, v3));
                                }
                                break;
                            case "Vec3":
                            case "UnityEngine.Vector3":
                                { 
                                    float v0 = float.Parse(value);
                                    float v1 = float.Parse(value2);
                                    float v2 = float.Parse(value3);
                                    new_node.setValue<Vector3>(new Vector3(v0, v1, v2));
                                }
                                break;
                            case "Vec2":
                            case "UnityEngine.Vector2":
                                { 
                                float v0 = float.Parse(value);
                                float v1 = float.Parse(value2);
                                new_node.setValue<Vector2>(new Vector2(v0, v1));
                                }
                                break;

                            case "Int32":
                            case "System.Int32":
                                {
                                    int v0 = int.Parse(value);
                                    new_node.setValue<int>(v0);
                                }
                                break;

                            case "Float":
                            case "System.Single":
                                {
                                    float v0 = float.Parse(value);
                                    new_node.setValue<float>(v0);
                                }
                                break;

                            case "Bool":
                            case "System.Boolean":
                                {
                                    // Only the exact text True gives true. Anything else,
                                    // including lower-case true, gives false.
                                    bool v0 = (value == "True");
                                    new_node.setValue<bool>(v0);
                                }
                                break;
                            case "String":
                            case "System.String":
                                {
                                    // Strings are stored as read, so a String node with an empty
                                    // Value attribute keeps an empty string, not null.
                                    new_node.setValue<string>(value);
                                }
                                break;

                        }

                        break;
                   
                }
            
            }

            if(parent == null)
            {
                addNode(new_node);
            }else
            {
                parent.addChild(new_node);
            }

            // Child elements become child nodes here. Recurses once per depth level.
            foreach (XmlNode child in node.ChildNodes)
            {
                loadNode_(ref new_node, child);
            }

        }

        /// <summary>
        /// Builds a new document with a UTF-8 declaration and a root element, so load reads the
        /// saved top-level nodes back from root's children. Save overwrites any existing file at
        /// path, and errors are logged, not thrown.
        /// </summary>
        public void save(string path)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));

                XmlElement root = doc.CreateElement("root");
                doc.AppendChild(root);



                foreach (var node in mNode)
                {
                    node.output(ref root, ref doc);
                }

                doc.Save(path);
            }
            catch (Exception e)
            {
                Logger.AddLog("RawData", "SaveError : " + e.ToString());
                Logger.AddLog("RawData", path);
            }
           

        }
    }

}

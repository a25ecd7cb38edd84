/*
 * Writes one Milo object tree to an XML file as a flat graph: a GraphNodeList plus one typed list
 * each for transforms, rooms, layout nodes, groups and RsRefs. Process creates the document and
 * the six list elements, which are kept in fields that every process_* method appends to, so
 * makeGlobalLists must run before any of them. The process_* methods descend from room to layout
 * node (through a TRANSFORM), then to group and RsRef (sometimes through a TRANSFORM), and then to
 * that RsRef's layout nodes. Each graph node points by NodeIndex into its typed list and by
 * FirstChild/ChildCount to a run of later graph nodes. Every level appends all sibling graph nodes
 * first and only then descends, which keeps each node's children adjacent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace LayoutNodeExporter
{
    class MiloToData
    {
        /// <summary>
        /// Process appends the Milo name and ".xml" with no separator, so this value must end with
        /// one, e.g. "out\" plus "apt" gives "out\apt.xml".
        /// </summary>
        private string exportPath = Environment.GetEnvironmentVariable("LAYOUT_EXPORT_PATH") ?? @"X:\gta5_dlc\mpPacks\mpApartment\build\dev\common\data\";

        /// <summary>
        /// The builder for the file being written; it is replaced on every Process call and used by
        /// all the methods below.
        /// </summary>
        private xmlUtil x_export;
        
        /// <summary>
        /// The heads of the six lists, set by makeGlobalLists; graph nodes go under
        /// g_graphNodeList_xe and entity data under the others, and item indexes are counted within
        /// each list.
        /// </summary>
        private XmlElement g_graphNodeList_xe;
        private XmlElement g_miloRoomList_xe;
        private XmlElement g_layoutNodeList_xe;
        private XmlElement g_groupList_xe;
        private XmlElement g_rsRefList_xe;
        private XmlElement g_transformList_xe;

        /// <summary>
        /// Writes the file only when it is absent or not read-only; otherwise it prints the path
        /// and blocks on a key press, and nothing is written for this Milo.
        /// </summary>
        public void Process(Milo milo)
        {
            string path = exportPath + milo.Name + ".xml";
            FileInfo f = new FileInfo(path);
            if (!f.Exists || (f.Attributes & FileAttributes.ReadOnly) == 0) // if not read-only
            {
                x_export = new xmlUtil();
                // The declaration must come before the root element, so it is appended first.
                XmlDeclaration xDec_export = x_export.xDoc.CreateXmlDeclaration("1.0", null, null);
                x_export.xDoc.AppendChild(xDec_export);

                // A null parent makes CMiloInterior the document root.
                XmlElement xe_data = x_export.addNode("CMiloInterior", null);
                x_export.addNode_innerText("Name", xe_data, milo.Name);
                x_export.addNode_innerText("File", xe_data, milo.File);
                // This must run before process_rooms, which appends into the list fields set here.
                makeGlobalLists(x_export, xe_data);

                process_rooms(milo.MiloRooms);
                // Save overwrites a writable existing file, so two Milos with the same name leave
                // only the last one on disk.
                x_export.xDoc.Save(path);
            }
            else
            {
                Console.WriteLine("File Locked!\n" + path);
                Console.ReadKey();
            }
        }

        /// <summary>
        /// Emits one ROOM graph node and one MiloRoom Item per room, then, in a second pass, gives
        /// each room its children. thisItemList[i] matches miloRoomList[i] because each room adds
        /// exactly one entry.
        /// </summary>
        private void process_rooms(List<MiloRoom> miloRoomList)
        {
            List<XmlElement> thisItemList = new List<XmlElement>();
            XmlElement xe_graphNode;
            XmlElement xe_room;
            foreach (MiloRoom room in miloRoomList)
            {
                // make graph node
                xe_graphNode = x_export.addNode_item(g_graphNodeList_xe);
                x_export.addNode_value("NodeType", "ROOM", xe_graphNode);
                thisItemList.Add(xe_graphNode);

                // make and store room
                xe_room = x_export.addNode_item(g_miloRoomList_xe);
                x_export.addNode("Name", xe_room).InnerText = room.Name;
                // NodeIndex is the 0-based position of the Item just added to MiloRoomList, e.g.
                // the third room gets 2.
                x_export.addNode_value("NodeIndex", getItemIdxFromParent(xe_room), xe_graphNode);
            }

            // get children count and go next
            for (int i = 0; i < miloRoomList.Count; i++)
            {
                // FirstChild must be recorded before process_layoutNodes appends anything, since
                // it is read from the current graph-node count.
                addFirstChildAndCount(thisItemList[i], miloRoomList[i].LayoutNodes.Count);
                process_layoutNodes(miloRoomList[i].LayoutNodes);
            }

        }

        /// <summary>
        /// Each layout node is wrapped in a TRANSFORM graph node holding its Translation and
        /// Rotation, and that node's single child is the LAYOUTNODE graph node. All the TRANSFORM
        /// nodes are appended first, in adjacent slots; the second loop then adds each layout
        /// node's subtree, so each LAYOUTNODE lands after the subtree of the one before it.
        /// </summary>
        private void process_layoutNodes(List<LayoutNode> layoutNodeList)
        {
            List<XmlElement> thisItemList = new List<XmlElement>();
            XmlElement xe_graphNode;
            XmlElement xe_transform;
            // transform
            foreach (LayoutNode ln in layoutNodeList)
            {
                xe_graphNode = x_export.addNode_item(g_graphNodeList_xe);
                x_export.addNode_value("NodeType", "TRANSFORM", xe_graphNode);
                thisItemList.Add(xe_graphNode);

                xe_transform = x_export.addNode_item(g_transformList_xe);
                x_export.addNode_value("NodeIndex", getItemIdxFromParent(xe_transform), xe_graphNode);
                // the same invariant-culture writer as an RsRef's offset, so the decimal separator
                // is always a dot, whatever the machine settings
                x_export.addNode_point3("Translation", ln.Translation, xe_transform);
                x_export.addNode_point3("Rotation", ln.Rotation, xe_transform);
            }
            
            // layoutNode
            for (int i = 0; i < layoutNodeList.Count; i++)
            {
                // ChildCount is 1 because the only child is the LAYOUTNODE graph node, which
                // process_layoutNode_afterTransform appends next.
                addFirstChildAndCount(thisItemList[i], 1);
                process_layoutNode_afterTransform(layoutNodeList[i]);
            }
        }

        /// <summary>
        /// Appends the LAYOUTNODE graph node and its LayoutNodeList Item, then the node's groups as
        /// its children. It is called right after its TRANSFORM parent recorded FirstChild, so that
        /// FirstChild points at the node made here.
        /// </summary>
        private void process_layoutNode_afterTransform(LayoutNode layoutNode)
        {
            // if there's a transform - this is the children
            XmlElement xe_graphNode;
            xe_graphNode = x_export.addNode_item(g_graphNodeList_xe);
            x_export.addNode_value("NodeType", "LAYOUTNODE", xe_graphNode);

            XmlElement xe_layoutNode = x_export.addNode_item(g_layoutNodeList_xe);
            x_export.addNode_value("NodeIndex", getItemIdxFromParent(xe_layoutNode), xe_graphNode);
            x_export.addNode("Name", xe_layoutNode).InnerText =  layoutNode.Name;
            // bool.ToString writes "True" or "False".
            x_export.addNode_value("Purchasable", layoutNode.Purchasable.ToString(), xe_layoutNode);



            // Recorded before process_groups, so FirstChild is the slot of the first GROUP graph
            // node; with no groups, ChildCount is 0.
            addFirstChildAndCount(xe_graphNode, layoutNode.Groups.Count);
            process_groups(layoutNode.Groups);
        }

        /// <summary>
        /// Uses the same two passes as rooms: the GROUP graph nodes and GroupList Items for all
        /// siblings come first, then each group's RsRefs as its children.
        /// </summary>
        private void process_groups(List<Group> groupList)
        {
            List<XmlElement> thisItemList = new List<XmlElement>();
            XmlElement xe_graphNode;
            XmlElement xe_group;
            foreach (Group group in groupList)
            {
                xe_graphNode = x_export.addNode_item(g_graphNodeList_xe);
                x_export.addNode_value("NodeType", "GROUP", xe_graphNode);
                thisItemList.Add(xe_graphNode);

                xe_group = x_export.addNode_item(g_groupList_xe);
                x_export.addNode_value("NodeIndex", getItemIdxFromParent(xe_group), xe_graphNode);
                x_export.addNode("Name", xe_group).InnerText = group.Name;
                // The ID from Group.setID is written as a decimal integer, which may be negative.
                x_export.addNode("ID", xe_group).InnerText = group.ID.ToString();
            }

            for (int i = 0; i < groupList.Count; i++)
            {
                addFirstChildAndCount(thisItemList[i], groupList[i].RsRefs.Count);
                process_rsRefs(groupList[i].RsRefs);
            }
        }

        /// <summary>
        /// An RsRef with any non-zero Translation or Rotation component gets a TRANSFORM graph
        /// node, whose one child is the RSREF node added later by process_rsRef. Otherwise the
        /// RSREF graph node sits directly in this run of siblings. RsRefList Items are shared by
        /// name: a repeated name reuses the index of the existing Item instead of adding another.
        /// </summary>
        private void process_rsRefs(List<RsRef> RsRefList)
        {
            List<XmlElement> thisItemList = new List<XmlElement>();
            XmlElement xe_graphNode;
            XmlElement xe_transform;
            XmlElement xe_rsRef;
            int rr_idx;

            int _lnCount;

            foreach (RsRef rsRef in RsRefList)
            {
                if (rsRef.Translation.IfNotZero() || rsRef.Rotation.IfNotZero())
                {
                    xe_graphNode = x_export.addNode_item(g_graphNodeList_xe);
                    x_export.addNode_value("NodeType", "TRANSFORM", xe_graphNode);
                    thisItemList.Add(xe_graphNode);

                    xe_transform = x_export.addNode_item(g_transformList_xe);
                    x_export.addNode_value("NodeIndex", getItemIdxFromParent(xe_transform), xe_graphNode);
                    x_export.addNode_point3("Translation", rsRef.Translation, xe_transform);
                    x_export.addNode_point3("Rotation", rsRef.Rotation, xe_transform);
                }
                else
                {
                    xe_graphNode = x_export.addNode_item(g_graphNodeList_xe);
                    x_export.addNode_value("NodeType", "RSREF", xe_graphNode);
                    thisItemList.Add(xe_graphNode);

                    // Searches the RsRefList Items already written; -1 means this name is new.
                    rr_idx = doesRsRefExist(rsRef);
                    if (rr_idx != -1)
                    {
                        x_export.addNode_value("NodeIndex", rr_idx.ToString(), xe_graphNode);

                    }
                    else
                    {
                        xe_rsRef = x_export.addNode_item(g_rsRefList_xe);
                        x_export.addNode_value("NodeIndex", getItemIdxFromParent(xe_rsRef), xe_graphNode);
                        x_export.addNode("Name", xe_rsRef).InnerText = rsRef.Name;
                        // ShopData is left empty, so the Item's InnerText equals its Name text,
                        // which doesRsRefExist compares against.
                        x_export.addNode("ShopData", xe_rsRef);
                    }
                }
            }

            for (int i = 0; i < RsRefList.Count; i++)
            {

                // The branch is read back from the NodeType written in the first loop;
                // thisItemList[i] lines up with RsRefList[i] because both branches add one entry
                // per ref.
                if (thisItemList[i].SelectSingleNode("NodeType").Attributes["value"].Value == "TRANSFORM")
                {
                    addFirstChildAndCount(thisItemList[i], 1);
                    process_rsRef(RsRefList[i]);
                }
                else
                {
                    _lnCount = RsRefList[i].LayoutNodes.Count;
                    // An RSREF with no layout nodes gets no FirstChild or ChildCount elements at
                    // all.
                    if (_lnCount != 0)
                    {
                        addFirstChildAndCount(thisItemList[i], _lnCount);
                        process_layoutNodes(RsRefList[i].LayoutNodes);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the RSREF graph node that is the single child of a TRANSFORM made in
        /// process_rsRefs, reusing RsRefList Items by name in the same way, then descends into the
        /// ref's own layout nodes.
        /// </summary>
        private void process_rsRef(RsRef rsRef)
        {
            // if there's a transform - this is the children
            XmlElement xe_graphNode;
            xe_graphNode = x_export.addNode_item(g_graphNodeList_xe);
            x_export.addNode_value("NodeType", "RSREF", xe_graphNode);


            int rr_idx = doesRsRefExist(rsRef);
            if (rr_idx != -1)
            {
                x_export.addNode_value("NodeIndex", rr_idx.ToString(), xe_graphNode);
            }
            else
            {
                XmlElement xe_rsRef = x_export.addNode_item(g_rsRefList_xe);
                x_export.addNode_value("NodeIndex", getItemIdxFromParent(xe_rsRef), xe_graphNode);
                x_export.addNode("Name", xe_rsRef).InnerText = rsRef.Name;
                x_export.addNode("ShopData", xe_rsRef);
            }

            int _lnCount = rsRef.LayoutNodes.Count;
            if (_lnCount != 0)
            {
                addFirstChildAndCount(xe_graphNode, _lnCount);
                process_layoutNodes(rsRef.LayoutNodes);
            }
        }

        // Utility
        private void addFirstChildAndCount(XmlElement Parent, int ChildCount)
        {
            // FirstChild is the current graph-node count plus one, the 1-based number that the
            // next graph node's index comment will show. For example, with 5 graph nodes so far,
            // FirstChild is 6, the next Item's comment reads 6 and its 0-based position is 5.
            int c = g_graphNodeList_xe.SelectNodes("Item").Count + 1;
            x_export.addNode_value("FirstChild", c.ToString(), Parent);
            x_export.addNode_value("ChildCount", ChildCount.ToString(), Parent);
        }

        private string getItemIdxFromParent(XmlElement parent_xe)
        {
            // Counts the Item elements in the list the element was just appended to, so count
            // minus 1 is its 0-based index, e.g. the first Item gives "0". This holds only for the
            // newest Item.
            XmlNodeList xnl = parent_xe.ParentNode.SelectNodes("Item");
            return (xnl.Count - 1).ToString();
        }

        private void makeGlobalLists(xmlUtil x_util, XmlElement parent_xe)
        {
            // Creates the six lists under the root in this order, which is the order they appear
            // in the output file.
            g_graphNodeList_xe = x_util.addNode("GraphNodeList", parent_xe);
            g_graphNodeList_xe.SetAttribute("type", "CGraphNode");

            g_transformList_xe = x_util.addNode("TranformList", parent_xe);
            g_transformList_xe.SetAttribute("type", "CTransform");

            g_miloRoomList_xe = x_util.addNode("MiloRoomList", parent_xe);
            g_miloRoomList_xe.SetAttribute("type", "CMiloRoom2");

            g_layoutNodeList_xe = x_util.addNode("LayoutNodeList", parent_xe);
            g_layoutNodeList_xe.SetAttribute("type", "CLayoutNode2");

            g_groupList_xe = x_util.addNode("GroupList", parent_xe);
            g_groupList_xe.SetAttribute("type", "CGroup2");

            g_rsRefList_xe = x_util.addNode("RsRefList", parent_xe);
            g_rsRefList_xe.SetAttribute("type", "CRsRef2");
        }

        // rsRefList operations
        private int doesRsRefExist(RsRef rsRef)
        {
            
            // A linear search by Item InnerText; it returns the 0-based position that NodeIndex
            // values use, or -1, and each lookup costs more as the list grows.
            XmlNodeList xnl = g_rsRefList_xe.SelectNodes("Item");

            for (int i = 0; i < xnl.Count; i++)
            {
                var node = xnl[i];
                if (node.InnerText == rsRef.Name)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}

/*
 * The command-line entry point: it reads a source layout XML and two lookup files, a dynamic-list
 * file and an rsRefs file, then exports each Milo element of the source through MiloToData.
 * ObjectifyMilo and ObjectifyLayoutNodes turn the XML into a tree of Milo, room, layout node,
 * group and RsRef objects. Along the way, each layout node's dynamic-list guid resolves to RsRef
 * names, and each name to its entry in the rsRefs file. setup_xDocs must run first, because the
 * object builders read all three loaded documents. RsRef entries carry their own layout nodes,
 * which are read recursively by the same method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace LayoutNodeExporter
{
    class Program
    {
        /// <summary>
        /// path to source xml from ilevel
        /// </summary>
        private string source_xml;

        /// <summary>
        /// path to the highest-most rsRef has layout dependencies
        /// </summary>
        private string rsRefList = Environment.GetEnvironmentVariable("LAYOUT_RSREFS") ?? @"X:\gta5_dlc\mpPacks\mpApartment\assets\interiors\layout\rsrRefs.xml"; // interiors scope _rsRefs.xml


        /// <summary>
        /// path to the dynamic lists - although none are dynamic
        /// </summary>
        private string dynamicLists = Environment.GetEnvironmentVariable("LAYOUT_DYNAMIC_LISTS") ?? @"X:\gta5_dlc\mpPacks\mpApartment\assets\interiors\layout\dynamic_lists.xml";

        /// <summary>
        /// .1az_01.xml
        /// </summary>
        private XmlDocument xDoc_source = new XmlDocument();
        
        /// <summary>
        /// dynamic_lists.xml
        /// </summary>
        private XmlDocument xDoc_dList = new XmlDocument();
        
        /// <summary>
        /// rsRefs.xml
        /// </summary>
        private XmlDocument xDoc_rsRef = new XmlDocument();

        /// <summary>
        /// Does nothing when given no arguments. args[0] is the source file path, and further
        /// arguments are ignored; each Milo gets a fresh MiloToData, so one file is written per
        /// Milo.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length != 0)
            {
                Program p = new Program();
                p.source_xml = args[0];
                p.setup_xDocs();

                MiloToData mtd;
                Milo milo;

                foreach (XmlElement milo_xe in p.xDoc_source.DocumentElement.SelectNodes("Milo"))
                {
                    mtd = new MiloToData();
                    milo = p.ObjectifyMilo(milo_xe);
                    mtd.Process(milo);
                }
            }
        }

        

        private void setup_xDocs()
        {
            // Load throws if a file is missing or not well-formed, which ends the run before any
            // export.
            xDoc_source.Load(source_xml);
            xDoc_dList.Load(dynamicLists);
            xDoc_rsRef.Load(rsRefList);
        }

        private Milo ObjectifyMilo(XmlElement s_milo_xe)
        {
            Milo milo = new Milo();
            milo.Name = s_milo_xe.GetAttribute("name");
            // File is the source file name without its folder or extension, e.g. a path ending in
            // apt_01.xml gives "apt_01"; it is the same for every Milo in the run.
            milo.File = Path.GetFileNameWithoutExtension(source_xml);

            foreach (XmlElement room_xe in s_milo_xe.SelectNodes("MloRoom"))
            {
                MiloRoom mr = new MiloRoom();
                mr.Name = room_xe.GetAttribute("name");

                ObjectifyLayoutNodes(room_xe, mr.LayoutNodes);

                // skip rooms without LayoutNodes
                if (mr.LayoutNodes.Count != 0)
                {
                    milo.MiloRooms.Add(mr);
                }

            }


            return milo;
        }

        /// <summary>
        /// Reads the LayoutNodeList/LayoutNode elements under parent_xe, a room or an RsRef of the
        /// rsRefs file, into layoutNodes.
        /// </summary>
        private void ObjectifyLayoutNodes(XmlElement parent_xe, List<LayoutNode> layoutNodes)
        {
            // Only LayoutNode elements inside a direct LayoutNodeList child are read. Each needs
            // Name, Translation, Rotation and Purchasable children, or SelectSingleNode returns
            // null and the next access throws.
            foreach (XmlElement ln_xe in parent_xe.SelectNodes("LayoutNodeList/LayoutNode"))
            {
                LayoutNode ln = new LayoutNode();
                
                ln.Name = ln_xe.SelectSingleNode("Name").InnerText;

                XmlElement translation_xe = ln_xe.SelectSingleNode("Translation") as XmlElement;
                ln.Translation.set_string(
                    translation_xe.GetAttribute("x"),
                    translation_xe.GetAttribute("y"),
                    translation_xe.GetAttribute("z"));

                XmlElement rotation_xe = ln_xe.SelectSingleNode("Rotation") as XmlElement;
                ln.Rotation.set_string(
                    rotation_xe.GetAttribute("x"),
                    rotation_xe.GetAttribute("y"),
                    rotation_xe.GetAttribute("z"));

                // bool.Parse accepts "true" or "false" in any letter case and throws on any other
                // text.
                ln.Purchasable = bool.Parse(ln_xe.SelectSingleNode("Purchasable").Attributes["value"].Value);

                // The node is added before its groups are filled in; the list holds the same
                // object, so later Groups.Add calls still show through it.
                layoutNodes.Add(ln);

                // Get LayoutNode's group, which is only one "dynamic_list"
                XmlElement Group_list_dynamic_xe = ln_xe.SelectSingleNode("GroupList/DynamicList") as XmlElement;
                // A layout node without GroupList/DynamicList gets no groups.
                if (Group_list_dynamic_xe != null)
                {
                    // The guid is matched against DynamicList elements in the dynamic-list file;
                    // an unknown guid is skipped without notice.
                    string _name_list = Group_list_dynamic_xe.GetAttribute("guid");

                    // find dynamic list in rsRef assoc
                    XmlElement dynamic_list = xDoc_dList.DocumentElement.SelectSingleNode("DynamicList[@guid=\"" + _name_list + "\"]") as XmlElement;
                    if (dynamic_list != null)
                    {
                        // Each RsRef name listed there becomes one group holding one RsRef, but
                        // only if the rsRefs file has a File/RsRef with that name.
                        foreach (XmlElement dl_rr_xe in dynamic_list.SelectNodes("RsRef"))
                        {
                            // find rsRef in low level
                            XmlElement rsRef_dlc_xe = xDoc_rsRef.DocumentElement.SelectSingleNode("File/RsRef[@name=\"" + dl_rr_xe.GetAttribute("name") + "\"]") as XmlElement;
                            if (rsRef_dlc_xe != null)
                            {

                                //
                                // Group
                                //
                                // make group using name of dynamic list reference
                                // which lets us create more than one rsRef to the same group
                                Group group = new Group();
                                // For example, ref "sofa" under layout node "ln1" gives the name
                                // "sofa_G" and an ID hashed from "sofa_Gln1", so the same ref
                                // under different layout nodes gets different IDs.
                                group.Name = dl_rr_xe.GetAttribute("name") + "_G";
                                group.setID(group.Name + ln.Name);
                                ln.Groups.Add(group);

                                //
                                // RsRef
                                //
                                RsRef rr = new RsRef();
                                rr.Name = dl_rr_xe.GetAttribute("name");

                                // bounds
                                XmlElement bounds_min_xe = rsRef_dlc_xe.SelectSingleNode("Bounds/Min") as XmlElement;
                                // Both Bounds/Min and Bounds/Max must exist and carry x, y and z,
                                // or the parse below throws.
                                XmlElement bounds_max_xe = rsRef_dlc_xe.SelectSingleNode("Bounds/Max") as XmlElement;

                                rr.BB.Min.set_string(
                                    bounds_min_xe.GetAttribute("x"),
                                    bounds_min_xe.GetAttribute("y"),
                                    bounds_min_xe.GetAttribute("z"));

                                rr.BB.Max.set_string(
                                    bounds_max_xe.GetAttribute("x"),
                                    bounds_max_xe.GetAttribute("y"),
                                    bounds_max_xe.GetAttribute("z"));


                                XmlElement rsref_tranlation_xe = rsRef_dlc_xe.SelectSingleNode("Translation") as XmlElement;
                                // Only Translation is read from the rsRefs entry, and Rotation
                                // stays at zero, so MiloToData chooses a TRANSFORM for this ref by
                                // its translation alone.
                                rr.Translation.set_string(
                                    rsref_tranlation_xe.GetAttribute("x"),
                                    rsref_tranlation_xe.GetAttribute("y"),
                                    rsref_tranlation_xe.GetAttribute("z"));

                                // the ref's own layout nodes, read as a room's
                                ObjectifyLayoutNodes(rsRef_dlc_xe, rr.LayoutNodes);

                                // The ref is added to its group only after its whole subtree,
                                // nested layout nodes included, has been read.
                                group.RsRefs.Add(rr);
                            }
                        }
                    }

                }

            }
        }
    }
}

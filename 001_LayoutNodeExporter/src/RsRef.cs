/*
 * Holds one referenced item: its name, offset, rotation, bounds and the layout nodes it carries.
 * The constructor creates each point and collection, so callers can fill them directly.
 */
using System.Collections.Generic;

namespace LayoutNodeExporter
{
    class RsRef
    {
        public string Name;
        public Point3_double Translation;
        public Point3_double Rotation;
        public Bounds BB;
        public List<LayoutNode> LayoutNodes;

        public RsRef()
        {
            BB = new Bounds();
            Translation = new Point3_double();
            Rotation = new Point3_double();
            LayoutNodes = new List<LayoutNode>();
        }

    }
}

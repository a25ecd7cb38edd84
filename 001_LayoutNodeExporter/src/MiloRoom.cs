/*
 * A named room and the layout nodes read for it.
 */
using System.Collections.Generic;

namespace LayoutNodeExporter
{
    class MiloRoom
    {
        public string Name;
        public List<LayoutNode> LayoutNodes;


        public MiloRoom()
        {
            LayoutNodes = new List<LayoutNode>();
        }

    }
}

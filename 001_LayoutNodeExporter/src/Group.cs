/*
 * A named group of RsRefs whose integer ID is the hash code of a given string.
 */
using System.Collections.Generic;

namespace LayoutNodeExporter
{
    class Group
    {
        public string Name;
        public List<RsRef> RsRefs;
        public int ID;

        public Group()
        {
            RsRefs = new List<RsRef>();
        }

        public void setID(string s)
        {
            ID = s.GetHashCode();
        }

    }
}

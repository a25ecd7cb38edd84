/*
 * A layout node: its name, translation, rotation, purchasable flag and groups, with its ID taken
 * from a string's hash code. The constructor creates the list and both points, so readers can fill
 * them at once.
 */
using System.Collections.Generic;

namespace LayoutNodeExporter
{
    class LayoutNode
    {
        public string Name;
        public List<Group> Groups;
        public Point3_double Translation;
        public Point3_double Rotation;
        public int ID;
        public bool Purchasable;

        public LayoutNode()
        {
            Groups = new List<Group>();
            Translation = new Point3_double();
            Rotation = new Point3_double();
        }

        public void setID(string s)
        {
            ID = s.GetHashCode();
        }
    }
}

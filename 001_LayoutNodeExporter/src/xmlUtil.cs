/*
 * A thin helper over one XmlDocument: it creates elements, appends them under a parent or as the
 * root, and returns them so callers can add further children. addNode_item puts a comment before
 * each Item showing its 1-based position in the parent. Point values are written either as given
 * strings or as doubles formatted in the invariant culture.
 */
using System.Globalization;
using System.Xml;

namespace LayoutNodeExporter
{
    class xmlUtil
    {
        public XmlDocument xDoc;

        public xmlUtil()
        {
            xDoc = new XmlDocument();
        }

        public XmlElement addNode(string Name, XmlElement parent_xe)
        {
            XmlElement xe = xDoc.CreateElement(Name);

            // A null parent makes the element the document root; an XmlDocument accepts only one
            // root element.
            if (parent_xe == null)
                xDoc.AppendChild(xe);
            else
                parent_xe.AppendChild(xe);

            return xe;
        }

        public XmlElement addNode_value(string Name, string v, XmlElement parent_xe)
        {
            XmlElement xe = addNode(Name, parent_xe);
            xe.SetAttribute("value", v);
            return xe;
        }

        public XmlElement addNode_item(XmlElement parent_xe)
        {
            return addNode_item_withIdxComment("Item", parent_xe);
        }

        public XmlElement addNode_item_withIdxComment(string t, XmlElement parent_xe)
        {
            // The comment is appended first and filled in after the Item exists, so the count
            // includes the new Item: the first Item in a list gets "   1    ". Only elements named
            // Item are counted.
            XmlComment xc = addComment("", parent_xe);
            XmlElement xe = addNode(t, parent_xe);
            xc.InnerText = "   " + parent_xe.SelectNodes("Item").Count.ToString() + "    ";
            return xe;
        }

        public XmlElement addNode_innerText(string name, XmlElement parent, string innerText)
        {
            XmlElement xe = addNode(name, parent);
            xe.InnerText = innerText;
            return xe;
        }

        public XmlElement addNode_point3(string name, string x, string y, string z, XmlElement parent)
        {
            XmlElement xe = addNode(name, parent);
            xe.SetAttribute("x", x);
            xe.SetAttribute("y", y);
            xe.SetAttribute("z", z);

            return xe;
        }

        public XmlElement addNode_point3(string name, Point3_double p3, XmlElement parent)
        {
            XmlElement xe = addNode(name, parent);
            // The invariant culture writes a dot as the decimal separator, the same form
            // Point3_double.set_string parses.
            xe.SetAttribute("x", p3.x.ToString(CultureInfo.InvariantCulture));
            xe.SetAttribute("y", p3.y.ToString(CultureInfo.InvariantCulture));
            xe.SetAttribute("z", p3.z.ToString(CultureInfo.InvariantCulture));

            return xe;
        }

        public XmlComment addComment(string c, XmlElement parent)
        {
            XmlComment xc = xDoc.CreateComment(c);
            parent.AppendChild(xc);
            return xc;
        }

    }
}

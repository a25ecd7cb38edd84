/*
 * Runs the LayoutNodeExporter program in-process, through its assembly's entry point, on a fresh
 * copy of the layout fixture folder, and checks the interior XML it writes. RunExporter sets the
 * three environment variables that hold the exporter's paths, lets a test prepare the export
 * folder, then invokes Main under a chosen culture. Environment variables and the current culture
 * are shared, so the assembly attribute runs tests one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class LayoutNodeExporterTests
    {
        /// <summary>
        /// Copies stubs/layout/ to a new folder, points the three settings at it and runs the
        /// exporter's Main on the copy's source file in the given culture; returns the export folder.
        /// </summary>
        internal static string RunExporter(Action<string> beforeRun, string culture = "")
        {
            // Each call gets its own temporary copy, so one test's output never meets another's.
            string dir = Stubs.Copy("layout");
            // The export path is given with a trailing separator.
            string export = Path.Combine(dir, "export") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(export);
            Environment.SetEnvironmentVariable("LAYOUT_RSREFS", Path.Combine(dir, "rsRefs.xml"));
            Environment.SetEnvironmentVariable("LAYOUT_DYNAMIC_LISTS", Path.Combine(dir, "dynamic_lists.xml"));
            Environment.SetEnvironmentVariable("LAYOUT_EXPORT_PATH", export);
            // Runs after the folder exists and before the export, so a test can place files in it.
            beforeRun(export);
            // Main is static, so Invoke gets null as its target; its single string[] argument,
            // holding the source file path, is wrapped in an object[].
            Stubs.InCulture(culture, () => typeof(LayoutNodeExporter.Program).Assembly.EntryPoint.Invoke(null,
                new object[] { new[] { Path.Combine(dir, "interior_layout.xml") } }));
            return export;
        }

        static string Names(XmlDocument doc, string list)
        {
            // Joins the Name text of each Item under the given list, in document order.
            return string.Join(",", doc.SelectNodes("/CMiloInterior/" + list + "/Item/Name").Cast<XmlNode>().Select(n => n.InnerText));
        }

        // a comma-decimal culture reads and writes the same dot-decimal coordinates
        [Theory]
        [InlineData("")]
        [InlineData("de-DE")]
        public void Export_writes_the_interior_graph_with_nested_and_reused_refs(string culture)
        {
            string export = RunExporter(e => { }, culture);

            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(export, "int_apartment.xml"));
            Assert.Equal("int_apartment", doc.SelectSingleNode("/CMiloInterior/Name").InnerText);
            Assert.Equal("interior_layout", doc.SelectSingleNode("/CMiloInterior/File").InnerText);
            // the room without layout nodes is dropped; the missing ref is skipped and the ref
            // used twice is written once
            Assert.Equal("living", Names(doc, "MiloRoomList"));
            Assert.Equal("sofa_node,table_node,cup_node", Names(doc, "LayoutNodeList"));
            Assert.Equal("sofa_a_G,lamp_G,lamp_G,table_set_G,cup_G", Names(doc, "GroupList"));
            Assert.Equal("sofa_a,lamp,table_set,cup", Names(doc, "RsRefList"));
            // Each Item's child elements give x y z, joined by '|', so the first transform's two
            // children read 1 2 0 and 0 0 90.
            Assert.Equal("1 2 0|0 0 90, 3 0 0|0 0 0, 0.5 0 0|0 0 0, 0.1 0.2 0.8|0 0 0", string.Join(", ",
                doc.SelectNodes("/CMiloInterior/TranformList/Item").Cast<XmlElement>().Select(i => string.Join("|",
                    i.ChildNodes.Cast<XmlElement>().Select(p => p.GetAttribute("x") + " " + p.GetAttribute("y") + " " + p.GetAttribute("z"))))));

            // type:index:first child:child count per graph node, FirstChild counted from 1
            string graph = string.Join(" ", doc.SelectNodes("/CMiloInterior/GraphNodeList/Item").Cast<XmlElement>().Select(i =>
                string.Join(":", i.ChildNodes.Cast<XmlElement>().Select(v => v.GetAttribute("value")))));
            // Items are numbered from 1 in list order: ROOM:0:2:2 points at items 2 and 3, the
            // first two transforms. RSREF:1 appears twice, as items 9 and 13, because the reused
            // ref keeps one index; an RSREF with no children has only type and index, while
            // RSREF:2:15:1 leads to item 15 and the nested layout node.
            Assert.Equal(
                "ROOM:0:2:2 TRANSFORM:0:4:1 TRANSFORM:1:10:1 " +
                "LAYOUTNODE:0:5:2 GROUP:0:7:1 GROUP:1:9:1 TRANSFORM:2:8:1 RSREF:0 RSREF:1 " +
                "LAYOUTNODE:1:11:2 GROUP:2:13:1 GROUP:3:14:1 RSREF:1 RSREF:2:15:1 " +
                "TRANSFORM:3:16:1 LAYOUTNODE:2:17:1 GROUP:4:18:1 RSREF:3", graph);
        }

        [Fact]
        public void Export_leaves_a_read_only_output_file_as_it_was()
        {
            string locked = null;
            // The output file is made read-only before the export runs.
            RunExporter(export =>
            {
                locked = Path.Combine(export, "int_apartment.xml");
                File.WriteAllText(locked, "locked");
                File.SetAttributes(locked, FileAttributes.ReadOnly);
            });

            // The exporter left the read-only file's text unchanged.
            Assert.Equal("locked", File.ReadAllText(locked));
        }
    }
}

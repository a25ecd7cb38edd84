/*
 * A box given by Min and Max points, both created at zero.
 */
namespace LayoutNodeExporter
{
    class Bounds
    {
        public Point3_double Min;
        public Point3_double Max;
        public Bounds()
        {
            Min = new Point3_double();
            Max = new Point3_double();
        }
    }
}

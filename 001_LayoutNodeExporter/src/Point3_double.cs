using System;
using System.Globalization;

namespace LayoutNodeExporter
{
    internal class Point3_double
    {
        public double x
        {
            get;
            set;
        }
        public double y
        {
            get;
            set;
        }
        public double z
        {
            get;
            set;
        }

        public void set_string(string _x, string _y, string _z)
        {
            // Double.Parse uses the invariant culture, so a dot is the decimal separator, and throws
            // on empty or malformed text, such as a missing attribute.
            x = Double.Parse(_x, CultureInfo.InvariantCulture);
            y = Double.Parse(_y, CultureInfo.InvariantCulture);
            z = Double.Parse(_z, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Exact comparison with zero; any tiny non-zero component counts as non-zero.
        /// </summary>
        internal bool IfNotZero()
        {
            if (x != 0)
                return true;
            if (y != 0)
                return true;
            if (z != 0)
                return true;
            return false;
        }
    }
}

/*
 * The top-level interior: its name, source file name and list of rooms.
 */
using System.Collections.Generic;

namespace LayoutNodeExporter
{
    class Milo
    {
        public string Name;
        public string File;
        public List<MiloRoom> MiloRooms;


        public Milo()
        {
            MiloRooms = new List<MiloRoom>();
        }

    }
}

using System;
using System.IO;

namespace Tests
{
    static class Stubs
    {
        /// <summary>
        /// Copies the files of stubs/NAME/ into a new temporary folder and returns that folder.
        /// </summary>
        public static string Copy(string name)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            string dir = Path.Combine(Path.GetTempPath(), name + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string f in Directory.GetFiles(Path.Combine(root, "stubs", name)))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            return dir;
        }
    }
}

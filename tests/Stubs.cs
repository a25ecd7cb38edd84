using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Tests
{
    static class Stubs
    {
        /// <summary>
        /// Copies the files of stubs/NAME/ into dir, a new temporary folder by default, and returns
        /// that folder.
        /// </summary>
        public static string Copy(string name, string dir = null)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            dir = dir ?? Path.Combine(Path.GetTempPath(), name + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string f in Directory.GetFiles(Path.Combine(root, "stubs", name)))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)), true);
            return dir;
        }

        /// <summary>
        /// Runs action with the thread's culture set to name ("" for the invariant culture), then
        /// puts the old culture back.
        /// </summary>
        public static void InCulture(string name, Action action)
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            try
            {
                action();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }
    }
}

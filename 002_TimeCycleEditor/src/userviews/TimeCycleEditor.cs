/*
 * Keeps a user's filter choices, models timecycle attributes as named lists of doubles, watches
 * the timecycle folder for XML writes and loads and saves those XML files. tcParser.mPath is the
 * one shared setting: LoadWeathers reads every XML file there into timecycleContainer objects, and
 * FileMonitor watches that same folder. Callers load with getFiles, edit a container's xmldata and
 * set its needsupdate flag, then call SaveFiles to write back only the flagged files. FileMonitor
 * raises onFileUpdated so a listener can reload, for example through UpdateXML.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Security.Permissions;
using System.Threading;
namespace TimeCycleEditor.userviews
{
    /// <summary>
    /// Four independent selection lists that narrow what is shown; the isIn methods are plain
    /// membership tests over them.
    /// </summary>
    class filters
    {
        public List<string> SelTimeCycles;//selected Timecycles from ListBox
        public List<string> SelRegions;//selected Regions from ListBox
        public List<string> SelPropertyitems;//selected attributes - reduce data display
        public List<int> selectedTimes; //selected time intervals - reduces data display
        public filters()
        {
            SelTimeCycles = new List<string>();//init
            SelRegions = new List<string>();//init
            SelPropertyitems = new List<string>();//init
            selectedTimes = new List<int>();//init
        }

         /// <summary>
         /// Empties all four selections at once, so afterwards every isIn check returns false.
         /// </summary>
         public void clear()
        {
            selectedTimes.Clear();
            SelPropertyitems.Clear();
            SelRegions.Clear();
            SelTimeCycles.Clear();
        }

        public bool isInselectedTimeCycles(string val)
        {
            if (SelTimeCycles.Contains(val))
            {
                return true;
            }

            return false;
        }

        public bool isInselectedRegions(string val)
        {
            if (SelRegions.Contains(val))
            {
                return true;
            }

            return false;
        }

        public bool isInselectedPropertys(string val)
        {
            if (SelPropertyitems.Contains(val))
            {
                return true;
            }

            return false;
        }

        public bool isInselectedTimes(int val)
        {
            if (selectedTimes.Contains(val))
            {
                return true;
            }

            return false;
        }
    }
}
namespace TimeCycleEditor
{
    /// <summary>
    /// One region's attribute entries; nothing here enforces unique attribute names within
    /// weatherEntries.
    /// </summary>
    public class timecycleData
    {
        private string m_region;
        public List<timecycleEntry> weatherEntries;
        public string region
        {
            get { return m_region; }
            set { m_region = value; }
        }
        public timecycleData()
        {
            weatherEntries = new List<timecycleEntry>();
        }
    }
    /// <summary>
    /// single entry with all 13 time intervals
    /// </summary>
    public class timecycleEntry
    {
        public string attrName;
        public List<double> attrVals;

        /// <summary>
        /// Parsing happens at construction, so a bad value string makes the constructor itself
        /// throw.
        /// </summary>
        public timecycleEntry(string Name,string val)
        {
            attrName = Name;
            attrVals = convertTonumeric(val);
        }

        /// <summary>
        /// Converts string with single value or strings with : to separated double values and saves them as list<double>
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private List<double> convertTonumeric(string val)
        {
            char[] delimiterChars = { ':', '\t','#',' '};
            List<double> retlist = new List<double>();
            // RemoveEmptyEntries drops the empty pieces that repeated delimiters leave. "1.5:2  3"
            // gives 1.5, 2, 3 with a dot as decimal separator, whatever the machine's culture. An
            // empty string gives an empty list.
            string[] splittedChars = val.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            foreach (string cha1 in splittedChars)
            {
                retlist.Add(Convert.ToDouble(cha1, CultureInfo.InvariantCulture));
            }
                return retlist;
        }

    }


    /// <summary>
    /// comtainter for complete time day and all
    /// regions and weather entries
    /// </summary>
    public class timecycleList
    {
        /// <summary>
        /// Maps a string key to a list of regions; an unknown key throws on indexer access, so
        /// callers should use ContainsKey or TryGetValue.
        /// </summary>
        private Dictionary<string, List<timecycleData>> m_weaterData;

        public Dictionary<string, List<timecycleData>> weaterData
        {
            get { return m_weaterData; }
            set { m_weaterData = value; }
        }
        public timecycleList()
        {
            m_weaterData = new Dictionary<string, List<timecycleData>>();

        }
    }



    class FileMonitor
    {

        
        // Define the event handlers. 
        
        public event EventHandler<FileUpdated> onFileUpdated;
        /// <summary>
        /// Watches only LastWrite changes to *.xml files directly in the folder, not in subfolders.
        /// </summary>
        private FileSystemWatcher fwatcher = new FileSystemWatcher();
        bool _fileChanged = false;

        [PermissionSet(SecurityAction.Demand, Name="FullTrust")]
        public FileMonitor()
        {
            // mPath is read once here, so changing tcParser.mPath later does not move an existing
            // watcher.
            fwatcher.Path = tcParser.mPath;
            fwatcher.NotifyFilter = NotifyFilters.LastWrite;
            fwatcher.Filter = "*.xml";
            fwatcher.Changed += new FileSystemEventHandler(Changed);
        }

        public void start()
        {
            fwatcher.EnableRaisingEvents = true;
        }
        public void stop()
        {
            fwatcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// _fileChanged flips on every notification, so only every second Changed event reaches
        /// onFileUpdated: the first sets the flag, the second raises the event and clears it.
        /// </summary>
        void Changed(object sender, FileSystemEventArgs e)
        {

            if (_fileChanged)
            {
                // Watching is paused while the handler waits a second and notifies listeners, so
                // writes in that window raise no event and are not counted by the toggle.
                stop();
                Console.WriteLine("Chnaged");
                Thread.Sleep(1000);
                    // The event runs on the watcher's callback thread, not the UI thread.
                    onFileUpdated(this, new FileUpdated(e));
                start();
               
            }
            _fileChanged = !_fileChanged;
        }

        // Class to hold the filesystemargs
        internal class FileUpdated : EventArgs
        {
            /// <summary>
            /// Full path of the changed file, taken from the watcher's event.
            /// </summary>
            public string XmlfileUpdate;
            public FileUpdated(FileSystemEventArgs e)
            {
                XmlfileUpdate = e.FullPath;
            }
        }
    }



    /// <summary>
    /// class for xml data on reading
    /// </summary>
    public class timecycleContainer
    {
        /// <summary>
        /// Full path as returned by Directory.GetFiles; UpdateSingleTC compares against it with
        /// exact string equality.
        /// </summary>
        public string filname;
        public XElement xmldata;
        /// <summary>
        /// Only containers with this set are written by SaveFiles; nothing here resets it after a
        /// save.
        /// </summary>
        public bool needsupdate;
    }



    /// <summary>
    /// main class to load save timecylcefiles
    /// </summary>
    
    public class tcParser
    {
        //file path of timecycle, also watched by FileMonitor; TIMECYCLE_PATH points it at this machine
        internal static string mPath = Environment.GetEnvironmentVariable("TIMECYCLE_PATH") ?? "X:\\gta5\\build\\dev\\common\\data\\timecycle\\";

        public string[] xmlFiles;
        public List<timecycleContainer> xNodes;

        private Object thisLock = new Object();

        /// <summary>
        /// Decides which file group LoadWeathers picks, so it must be set before getFiles or
        /// UpdateXML.
        /// </summary>
        public TCFileType TargetType = TCFileType.ConsoleFiles;

        public tcParser()
        {
            xNodes = new List<timecycleContainer>();
        }

        public void getFiles()
        {
            xNodes.Clear();
            LoadWeathers();
        }

        /// <summary>
        /// Each flagged file gets its first save try plus 10 retries, so up to 11 tries in all.
        /// </summary>
        public bool SaveFiles()
        {
            return SaveWeathers(10);
        }

        /// <summary>
        /// fName is ignored: every file is reloaded and all unsaved edits and needsupdate flags in
        /// xNodes are lost.
        /// </summary>
        public void UpdateXML(string fName)
        {
            LoadWeathers();
        }

        /// <summary>
        /// Saves the xml file(s) with 10 retrys
        /// </summary>
        /// <param name="attempts"></param>
        /// <returns></returns>
        private Boolean SaveWeathers(int attempts)
        {
            // Returns true once every flagged file is saved; a file that still fails after its
            // retries throws out of the loop, so later files are not saved.
            foreach (timecycleContainer n in xNodes)
            {
                if (n.needsupdate == true)
                {
                    //check if file is readonly
                    if ((File.GetAttributes(n.filname) & FileAttributes.ReadOnly)== FileAttributes.ReadOnly) {
                        // Clears only the read-only bit and keeps the other attributes, so the
                        // save can overwrite a locked file.
                        File.SetAttributes(n.filname, File.GetAttributes(n.filname) & ~FileAttributes.ReadOnly);
                    }

                    savefile(n, attempts);
                }
            }

            return true;
        }

        /// <summary>
        /// Retries recursively: with attempts 2, a failing save tries at 2, 1 and 0, waiting 200 ms
        /// after each of the first two failures, and rethrows the third exception.
        /// </summary>
        private void savefile(timecycleContainer tc, int attempts)
        {
            try
            {
                tc.xmldata.Save(tc.filname);
            }
            catch (Exception e)
            {
                if (attempts == 0)
                {
                    throw e;
                }
                else
                {
                    Thread.Sleep(200);
                    attempts--;
                    savefile(tc, attempts);
                }
            }
        }



        /// <summary>
        /// Update single file to show last changement
        /// </summary>
        /// <param name="fName"></param>
        /// 
        private void UpdateSingleTC(String fName)
        {
            DateTime localDate;
            foreach (timecycleContainer n in xNodes)
            {
                if (n.filname == fName)
                {
                    // The lock covers only the reload of this container; the loop over xNodes
                    // itself is outside it.
                    lock (thisLock)
                    {
                        try
                        {
                            if (File.Exists(n.filname))
                            {
                                localDate = DateTime.Now;
                                // Setting the creation time to now marks the file as just
                                // refreshed before its XML is read again.
                                File.SetCreationTime(n.filname, localDate);
                                n.xmldata = XElement.Load(n.filname, LoadOptions.PreserveWhitespace);
                            }
                        }
                        catch
                        {
                            // Any failure, including a parse error, is only logged, and the
                            // container keeps its previous xmldata.
                            Console.WriteLine("Error loading File");
                        }
                    }
                }
            }
            return;
        }


        //Load Files from directory to XElement/List

        private void LoadWeathers()
        {
            xNodes.Clear();
            string[] files = Directory.GetFiles(mPath, "*.xml");
            // The PC set is a subset of all XML files; the console set is everything else, so each
            // file falls into exactly one group.
            string[] PCFiles = Directory.GetFiles(mPath, "*_PC.xml");
            string[] ConsoleFiles = files.Where(F => !PCFiles.Contains(F)).ToArray();
            string[] cFiles;
            if (this.TargetType == TCFileType.ConsoleFiles)
            {
                cFiles = ConsoleFiles;
            }
            else{
                cFiles = PCFiles;
            }
            foreach (string s in cFiles)
            {
                var TC = new timecycleContainer();
                TC.filname = s;
                // PreserveWhitespace keeps the original layout so a later Save changes as little
                // as possible; a malformed file throws here, leaving xNodes holding only the files
                // loaded before it.
                TC.xmldata = XElement.Load(s, LoadOptions.PreserveWhitespace);
                xNodes.Add(TC);
               
            }

        }
    }
}

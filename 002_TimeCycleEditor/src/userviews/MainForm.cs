/*
 * Lets a user view and edit time-cycle values: tcParser supplies the loaded containers, loadLists
 * turns their cycle, region and property elements into a timecycleList and refills four filter
 * lists, and fillGrid shows the entries that pass the filters, one column per selected time. A
 * right-click on a value cell opens the DataGridViewColumnSelector popup; its update and paste
 * actions end in setValue, which changes the entry, its XML element text and the grid cell
 * together and marks the container for saving. mElements ties each entry to its element and row
 * Tags tie each grid row to its entry, so each load rebuilds both. FileMonitor reports are passed
 * to the UI thread and trigger a full reload.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;

namespace TimeCycleEditor.userviews
{
    /// <summary>
    /// The editor's window: loads the time-cycle files of the chosen type, filters them through
    /// four lists, shows the values in a grid, edits them through the popup and saves them; it
    /// reloads when FileMonitor reports a change.
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// Holds the chosen file type and the loaded containers in xNodes; every load and save goes
        /// through it.
        /// </summary>
        internal tcParser tcp = new tcParser();
        /// <summary>
        /// Rebuilt from scratch by each loadLists: cycle name to its regions, each with its
        /// property entries.
        /// </summary>
        private timecycleList mTimecycles;
        private filters mFilters = new filters();
        // the property element of each entry, where its edits go
        private Dictionary<timecycleEntry, XElement> mElements = new Dictionary<timecycleEntry, XElement>();
        private FileMonitor mMonitor = new FileMonitor();
        // the right-clicked cell, and what Copy took: its value, its row's values by time and
        // its column's values by row
        private DataGridViewCell mClickedCell;
        private object mCopyValue;
        private Dictionary<int, object> mCopyRow = new Dictionary<int, object>();
        private List<object> mCopyColumn = new List<object>();
        // set while the lists are refilled, so that their selection events wait for the last one
        private bool mLoading;

        internal ComboBox cbFileType = new ComboBox();
        internal ListBox lbTimeCycles = new ListBox();
        internal ListBox lbRegions = new ListBox();
        internal ListBox lbProperties = new ListBox();
        internal ListBox lbTimes = new ListBox();
        internal DataGridView grid = new DataGridView();
        internal Button btnSave = new Button();
        /// <summary>
        /// Built in the constructor over grid; its popup raises the two events handled below.
        /// </summary>
        internal DataGridViewColumnSelector selector;

        public MainForm()
        {
            Text = "Time Cycle Editor";
            Icon = Properties.Resources.rockstar;
            Size = new Size(1200, 700);

            cbFileType.DropDownStyle = ComboBoxStyle.DropDownList;
            cbFileType.Items.AddRange(new object[] { TCFileType.ConsoleFiles, TCFileType.PCFiles });
            // Set before the handler is attached, so building the window does not read the files a
            // second time.
            cbFileType.SelectedItem = tcp.TargetType;
            cbFileType.SelectedIndexChanged += cbFileType_SelectedIndexChanged;
            FlowLayoutPanel top = new FlowLayoutPanel();
            top.Dock = DockStyle.Top;
            top.Height = 30;
            top.Controls.Add(cbFileType);
            btnSave.Text = "Save";
            btnSave.Click += (s, e) => tcp.SaveFiles();
            top.Controls.Add(btnSave);

            FlowLayoutPanel left = new FlowLayoutPanel();
            left.Dock = DockStyle.Left;
            left.Width = 180;
            left.FlowDirection = FlowDirection.TopDown;
            string[] captions = { "Timecycles", "Regions", "Properties", "Times" };
            ListBox[] lists = { lbTimeCycles, lbRegions, lbProperties, lbTimes };
            for (int i = 0; i < lists.Length; i++)
            {
                Label caption = new Label();
                caption.Text = captions[i];
                // Several items can be selected, and the filters take every selected item.
                lists[i].SelectionMode = SelectionMode.MultiExtended;
                lists[i].Width = 170;
                lists[i].Height = 120;
                // All four lists share one handler, which reads all of them at once.
                lists[i].SelectedIndexChanged += filter_SelectedIndexChanged;
                left.Controls.Add(caption);
                left.Controls.Add(lists[i]);
            }

            grid.Dock = DockStyle.Fill;
            // No blank new row, so every grid row is one built by fillGrid with an entry in its
            // Tag.
            grid.AllowUserToAddRows = false;
            // Cells are never typed into; values change only through the popup and setValue.
            grid.ReadOnly = true;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            grid.MouseClick += grid_MouseClick;
            selector = new DataGridViewColumnSelector(grid);
            selector.NumericChanged += selector_NumericChanged;
            selector.CopyPasteClick += selector_CopyPasteClick;

            // The grid is added first and docked Fill, so the panels added after it take the top
            // and left edges and the grid gets the rest.
            Controls.Add(grid);
            Controls.Add(left);
            Controls.Add(top);

            // The files must be read first, because loadLists builds everything from tcp.xNodes.
            tcp.getFiles();
            loadLists();
            // Subscribed before start so no report is raised without a handler; the monitor is
            // stopped when the window closes.
            mMonitor.onFileUpdated += mMonitor_onFileUpdated;
            mMonitor.start();
            FormClosed += (s, e) => mMonitor.stop();
        }

        private void mMonitor_onFileUpdated(object sender, FileMonitor.FileUpdated e)
        {
            // raised on the watcher's thread; the reload runs on the window's
            BeginInvoke((MethodInvoker)delegate
            {
                // Hands the reported file to tcParser, then rebuilds lists and grid; the reload
                // selects every item again, resetting the user's filter choices.
                tcp.UpdateXML(e.XmlfileUpdate);
                loadLists();
            });
        }

        private void cbFileType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switching type rereads the files of the new type and rebuilds lists and grid with
            // every item selected.
            tcp.TargetType = (TCFileType)cbFileType.SelectedItem;
            tcp.getFiles();
            loadLists();
        }

        /// <summary>
        /// Builds the timecycle list from the loaded containers, refills the four lists with every
        /// item selected and redraws the grid.
        /// </summary>
        private void loadLists()
        {
            // mElements is cleared along with the list, since both are keyed by the entries this
            // load creates.
            mTimecycles = new timecycleList();
            mElements.Clear();
            foreach (timecycleContainer tc in tcp.xNodes)
            {
                foreach (XElement cycle in tc.xmldata.Elements("cycle"))
                {
                    List<timecycleData> regions = new List<timecycleData>();
                    foreach (XElement region in cycle.Elements("region"))
                    {
                        timecycleData data = new timecycleData();
                        // A region with no name attribute gets a null region name.
                        data.region = (string)region.Attribute("name");
                        foreach (XElement property in region.Elements())
                        {
                            // timecycleEntry splits the element's text into its numbers; the
                            // element's local name becomes the property name.
                            timecycleEntry entry = new timecycleEntry(property.Name.LocalName, property.Value);
                            data.weatherEntries.Add(entry);
                            // Kept so setValue can rewrite this element's text when the entry is
                            // edited.
                            mElements[entry] = property;
                        }
                        regions.Add(data);
                    }
                    // Assigned by name, so a later cycle with the same name, even from another
                    // container, replaces the earlier one's regions.
                    mTimecycles.weaterData[(string)cycle.Attribute("name")] = regions;
                }
            }

            // Lazy: each of the fills below walks all regions again.
            IEnumerable<timecycleData> allData = mTimecycles.weaterData.Values.SelectMany(d => d);
            // Each SetSelected in fillList raises SelectedIndexChanged; the flag stops the handler
            // from building the grid from half-filled lists.
            mLoading = true;
            fillList(lbTimeCycles, mTimecycles.weaterData.Keys);
            fillList(lbRegions, allData.Select(d => d.region).Distinct());
            fillList(lbProperties, allData.SelectMany(d => d.weatherEntries).Select(en => en.attrName).Distinct());
            // Thirteen times, 0 to 12, matching the 13 columns fillGrid can add.
            fillList(lbTimes, Enumerable.Range(0, 13));
            mLoading = false;
            // One grid build after all four lists are filled and selected.
            filter_SelectedIndexChanged(null, null);
        }

        private void fillList<T>(ListBox lb, IEnumerable<T> items)
        {
            lb.Items.Clear();
            // AddRange takes object[], so the items are boxed; the times stay ints, which the
            // filter handler casts back.
            lb.Items.AddRange(items.Cast<object>().ToArray());
            for (int i = 0; i < lb.Items.Count; i++)
            {
                // Every item starts selected, so a fresh load shows everything.
                lb.SetSelected(i, true);
            }
        }

        private void filter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mLoading)
            {
                return;
            }
            // The filters are rebuilt from all four lists each time, not only from the one that
            // changed.
            mFilters.clear();
            mFilters.SelTimeCycles.AddRange(lbTimeCycles.SelectedItems.Cast<string>());
            mFilters.SelRegions.AddRange(lbRegions.SelectedItems.Cast<string>());
            mFilters.SelPropertyitems.AddRange(lbProperties.SelectedItems.Cast<string>());
            mFilters.selectedTimes.AddRange(lbTimes.SelectedItems.Cast<int>());
            fillGrid();
        }

        /// <summary>
        /// One row for each timecycle, region and property that the filters let through, one
        /// column for each selected time (its Tag); each value cell holds a decimal.
        /// </summary>
        private void fillGrid()
        {
            // The columns are rebuilt from the current time filter on every call.
            grid.Rows.Clear();
            grid.Columns.Clear();
            grid.Columns.Add("Timecycle", "Timecycle");
            grid.Columns.Add("Region", "Region");
            grid.Columns.Add("Property", "Property");
            for (int t = 0; t < 13; t++)
            {
                if (mFilters.isInselectedTimes(t))
                {
                    // The column's name is the time as text, which setValue uses to find it; its
                    // int Tag gives the time and marks it as a value column, unlike the three
                    // label columns.
                    grid.Columns[grid.Columns.Add(t.ToString(), t.ToString())].Tag = t;
                }
            }

            // Rows follow the dictionary's order of cycles, then each cycle's regions and entries
            // in file order.
            foreach (KeyValuePair<string, List<timecycleData>> tc in mTimecycles.weaterData)
            {
                if (!mFilters.isInselectedTimeCycles(tc.Key))
                    continue;
                foreach (timecycleData data in tc.Value)
                {
                    if (!mFilters.isInselectedRegions(data.region))
                        continue;
                    foreach (timecycleEntry entry in data.weatherEntries)
                    {
                        if (!mFilters.isInselectedPropertys(entry.attrName))
                            continue;
                        DataGridViewRow row = grid.Rows[grid.Rows.Add(tc.Key, data.region, entry.attrName)];
                        // The Tag is how setValue, and through it the paste code, gets from a row
                        // back to its entry.
                        row.Tag = entry;
                        foreach (DataGridViewColumn col in grid.Columns)
                        {
                            // a property with fewer values leaves its later times empty
                            if (col.Tag is int && (int)col.Tag < entry.attrVals.Count)
                            {
                                // For example, an entry with 4 values under times 0 to 12 fills
                                // columns 0 to 3 and leaves 4 to 12 null, which a right-click then
                                // ignores.
                                row.Cells[col.Index].Value = (decimal)entry.attrVals[(int)col.Tag];
                            }
                        }
                    }
                }
            }
        }

        private void grid_MouseClick(object sender, MouseEventArgs e)
        {
            // MouseClick gives only a point, so the cell is found by hit-testing it.
            DataGridView.HitTestInfo hit = grid.HitTest(e.X, e.Y);
            // only value cells open the popup
            if (e.Button == MouseButtons.Right && hit.Type == DataGridViewHitTestType.Cell
                && grid[hit.ColumnIndex, hit.RowIndex].Value is decimal)
            {
                // Remembered for the popup's later events, which act on this cell's row and time.
                mClickedCell = grid[hit.ColumnIndex, hit.RowIndex];
                selector.showCollmenu(e.Location, mClickedCell.Value);
            }
        }

        private void selector_NumericChanged(object sender, DataGridViewColumnSelector.ValueChanged e)
        {
            // The column's Tag is an int here, because the popup only opens on value cells.
            setValue(mClickedCell.OwningRow, (int)mClickedCell.OwningColumn.Tag, e.newVal);
        }

        private void selector_CopyPasteClick(object sender, DataGridViewColumnSelector.CopyPasteEvent e)
        {
            List<DataGridViewCell> selected = grid.SelectedCells.Cast<DataGridViewCell>().ToList();
            // Only cells in time columns can take a pasted value; label cells are dropped.
            List<DataGridViewCell> selectedValues = selected.Where(c => c.OwningColumn.Tag is int).ToList();
            switch (e.CopyPasteType)
            {
                case DataGridViewColumnSelector.CopyPasteMethods.pCopy:
                    // Copy stores three things at once: the clicked value, its row's values keyed
                    // by time for the shown times, and the clicked column's values in grid row
                    // order.
                    mCopyValue = mClickedCell.Value;
                    mCopyRow = grid.Columns.Cast<DataGridViewColumn>().Where(col => col.Tag is int)
                        .ToDictionary(col => (int)col.Tag, col => mClickedCell.OwningRow.Cells[col.Index].Value);
                    // With 18 rows shown this holds 18 values, which pColumn later pastes by row
                    // position.
                    mCopyColumn = grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[mClickedCell.ColumnIndex].Value).ToList();
                    break;
                case DataGridViewColumnSelector.CopyPasteMethods.pSelection:
                    // Each selected value cell gets the single copied value; with nothing copied
                    // yet setValue does nothing.
                    foreach (DataGridViewCell cell in selectedValues)
                    {
                        setValue(cell.OwningRow, (int)cell.OwningColumn.Tag, mCopyValue);
                    }
                    break;
                case DataGridViewColumnSelector.CopyPasteMethods.PRow:
                    // A row counts if any of its cells is selected, label cells included, and each
                    // row is pasted once.
                    foreach (DataGridViewRow row in selected.Select(c => c.OwningRow).Distinct())
                    {
                        foreach (KeyValuePair<int, object> timeValue in mCopyRow)
                        {
                            // Times copied but missing from this entry are skipped by setValue.
                            setValue(row, timeValue.Key, timeValue.Value);
                        }
                    }
                    break;
                case DataGridViewColumnSelector.CopyPasteMethods.pColumn:
                    // Each distinct selected value column receives the copied column, row i taking
                    // value i.
                    foreach (DataGridViewColumn col in selectedValues.Select(c => c.OwningColumn).Distinct())
                    {
                        // Stops at the shorter of the copied column and the current rows, so a
                        // grid that shrank since the copy takes only the first values.
                        for (int i = 0; i < mCopyColumn.Count && i < grid.Rows.Count; i++)
                        {
                            setValue(grid.Rows[i], (int)col.Tag, mCopyColumn[i]);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Puts a decimal value into the row's entry at time, into that number of its property
        /// element's text (the rest of the text stays as loaded) and into the grid, and marks its
        /// container for saving. Nothing copied, an empty cell or a time the entry lacks changes
        /// nothing.
        /// </summary>
        private void setValue(DataGridViewRow row, int time, object value)
        {
            timecycleEntry entry = (timecycleEntry)row.Tag;
            if (!(value is decimal) || time >= entry.attrVals.Count)
            {
                return;
            }
            // The entry stores a double, while the grid cell keeps the decimal.
            entry.attrVals[time] = (double)(decimal)value;

            XElement property = mElements[entry];
            // the numbers as timecycleEntry splits them, written back with a dot as it reads them
            int number = 0;
            // Every run of characters other than ':', '#' and whitespace counts as one number;
            // only the match whose count equals time is replaced, and the delimiters stay. For
            // example, text "0.5:1.25 2" with time 1 and 9.5 becomes "0.5:9.5 2"; InvariantCulture
            // keeps the dot in a comma-decimal culture.
            property.Value = Regex.Replace(property.Value, @"[^:#\s]+", m => number++ == time ? ((decimal)value).ToString(CultureInfo.InvariantCulture) : m.Value);
            // AncestorsAndSelf().Last() is the root element above the property; the container
            // whose xmldata is that root is marked, and Single throws if none or several match.
            tcp.xNodes.Single(tc => tc.xmldata == property.AncestorsAndSelf().Last()).needsupdate = true;

            // The column exists only while this time is shown; a pasted row can carry times that
            // are now filtered out.
            if (grid.Columns.Contains(time.ToString()))
            {
                row.Cells[time.ToString()].Value = value;
            }
        }
    }
}

/*
 * Drives the real MainForm against copies of the timecycle fixture files found through
 * TIMECYCLE_PATH, feeding it clicks and list changes and pumping messages with
 * Application.DoEvents. Open restores the files and shows a new window; Row and Cell find values
 * by cycle, region, property and time column name; Popup, Select, Column and RowValues work the
 * right-click popup and read grid values back. Each test closes its window in a finally block,
 * which also stops that window's file monitor.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TimeCycleEditor;
using TimeCycleEditor.userviews;
using Xunit;

namespace Tests
{
    public class TimeCycleEditorTests
    {
        // one data folder for the whole run: tcParser reads TIMECYCLE_PATH once
        static readonly string Dir = Stubs.Copy("timecycle");

        static TimeCycleEditorTests()
        {
            Environment.SetEnvironmentVariable("TIMECYCLE_PATH", Dir);
        }

        /// <summary>
        /// Lays the stand-in files anew and shows the editor's window on them.
        /// </summary>
        internal static MainForm Open()
        {
            // Copies over Dir again, overwriting files, so edits saved or written by an earlier
            // test are undone.
            Stubs.Copy("timecycle", Dir);
            MainForm form = new MainForm();
            form.Show();
            // Lets the shown window finish creating and laying out its controls before a test
            // reads cell positions.
            Application.DoEvents();
            return form;
        }

        internal static DataGridViewRow Row(MainForm form, string timecycle, string region, string property)
        {
            // Single fails the test when no row, or more than one, has these three labels.
            return form.grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == timecycle
                && (string)r.Cells[1].Value == region && (string)r.Cells[2].Value == property);
        }

        internal static object Cell(MainForm form, string timecycle, string region, string property, int time)
        {
            // Value columns are named by their time, so time 5 is the column "5".
            return Row(form, timecycle, region, property).Cells[time.ToString()].Value;
        }

        /// <summary>
        /// Right-clicks the grid's cell as a user would, then clicks the popup's button after
        /// setting its number to newValue.
        /// </summary>
        static void Popup(MainForm form, int row, int time, string button, decimal newValue = 0)
        {
            Rectangle r = form.grid.GetCellDisplayRectangle(form.grid.Columns[time.ToString()].Index, row, false);
            // OnMouseClick is protected, so it is invoked by reflection; it raises MouseClick and
            // runs the form's right-click handler as a real click would, 5 pixels inside the cell.
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.grid,
                new object[] { new MouseEventArgs(MouseButtons.Right, 1, r.X + 5, r.Y + 5, 0) });
            // Reads the selector's mPopup field to reach the popup's hosted controls.
            ToolStripDropDown popup = (ToolStripDropDown)typeof(DataGridViewColumnSelector)
                .GetField("mPopup", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.selector);
            Control[] controls = popup.Items.Cast<ToolStripControlHost>().Select(h => h.Control).ToArray();
            // 0 means no change, so this helper cannot set a number to 0.
            if (newValue != 0)
                ((NumericUpDown)controls[0]).Value = newValue;
            // The button is found by its caption and must be the only one with it.
            controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Arguments come in row, time pairs: Select(form, 4, 0, 5, 1) selects row 4 at time 0 and
        /// row 5 at time 1.
        /// </summary>
        static void Select(MainForm form, params int[] rowTimePairs)
        {
            form.grid.ClearSelection();
            for (int i = 0; i < rowTimePairs.Length; i += 2)
                form.grid.Rows[rowTimePairs[i]].Cells[rowTimePairs[i + 1].ToString()].Selected = true;
        }

        static decimal[] Column(MainForm form, int time)
        {
            // The decimal cast throws on an empty cell, so these helpers expect every time column
            // shown and filled.
            return form.grid.Rows.Cast<DataGridViewRow>().Select(r => (decimal)r.Cells[time.ToString()].Value).ToArray();
        }

        static decimal[] RowValues(MainForm form, int row)
        {
            return Enumerable.Range(0, 13).Select(t => (decimal)form.grid.Rows[row].Cells[t.ToString()].Value).ToArray();
        }

        [Fact]
        public void Window_shows_the_chosen_files_values_through_the_filters()
        {
            MainForm form = Open();
            try
            {
                // console files: clear.xml and rain.xml (rain, storm), two regions, three properties
                Assert.Equal(18, form.grid.Rows.Count);
                Assert.Equal(3 + 13, form.grid.Columns.Count);
                Assert.Equal(2.05m, Cell(form, "clear", "URBAN", "sun_col_r", 5));
                Assert.Equal(5.32m, Cell(form, "storm", "GLOBAL", "fog_density", 12));

                // Setting SelectedItem raises SelectedIndexChanged at once, so the grid already
                // shows the PC files when the next line reads it.
                form.cbFileType.SelectedItem = TCFileType.PCFiles;
                Assert.Equal(6, form.grid.Rows.Count);
                Assert.Equal(7.05m, Cell(form, "clear", "GLOBAL", "sun_col_r", 5));
                // After the switch every region is selected again.
                Assert.Equal(new object[] { "GLOBAL", "URBAN" }, form.lbRegions.SelectedItems.Cast<object>());

                // Deselecting URBAN rebuilds the grid with GLOBAL rows only.
                form.lbRegions.SetSelected(1, false);
                Assert.Equal(new[] { "GLOBAL" }, form.grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value).Distinct());
                // Deselecting time 5 removes its column, leaving 12 time columns.
                form.lbTimes.SetSelected(5, false);
                Assert.False(form.grid.Columns.Contains("5"));
                Assert.Equal(3 + 12, form.grid.Columns.Count);
            }
            finally
            {
                form.Close();
            }
        }

        // the files' dot-decimal values read the same in a comma-decimal culture
        [Theory]
        [InlineData("")]
        [InlineData("de-DE")]
        public void Entry_splits_values_at_every_delimiter(string culture)
        {
            // The tab, '#', ':' and the double space all split, and the double space yields no
            // empty value.
            Stubs.InCulture(culture, () =>
                Assert.Equal(new[] { 1.5, 2, 3, 4, 5 }, new timecycleEntry("p", "1.5:2\t3#4  5").attrVals));
        }

        [Fact]
        public void Popup_updates_copies_and_pastes_cells()
        {
            MainForm form = Open();
            try
            {
                // rows 0 to 2: clear GLOBAL sun_col_r, sky_col_b, fog_density
                Popup(form, 0, 3, "Update", 9.5m);
                Assert.Equal(9.5m, Cell(form, "clear", "GLOBAL", "sun_col_r", 3));

                // Captured before Copy so the pastes below can be compared with what row 1 and
                // time column 2 held.
                decimal[] copiedRow = RowValues(form, 1);
                decimal[] copiedColumn = Column(form, 2);
                Popup(form, 1, 2, "Copy");

                Select(form, 4, 0, 5, 1);
                // The right-clicked cell only opens the popup; the paste acts on the cells
                // selected before it.
                Popup(form, 0, 0, "Paste into Selection");
                // Both selected cells take 1.12, the value copied from row 1 at time 2.
                Assert.Equal(1.12m, form.grid.Rows[4].Cells["0"].Value);
                Assert.Equal(1.12m, form.grid.Rows[5].Cells["1"].Value);
                // Row 5 at time 0 was not selected and keeps its value.
                Assert.Equal(2.2m, form.grid.Rows[5].Cells["0"].Value);

                // One cell each in rows 6 and 8 makes those whole rows targets of the row paste.
                Select(form, 6, 9, 8, 0);
                Popup(form, 0, 0, "Paste duplicate Rows");
                Assert.Equal(copiedRow, RowValues(form, 6));
                Assert.Equal(copiedRow, RowValues(form, 8));
                // Row 7, between them, is left as it was.
                Assert.Equal(3.11m, form.grid.Rows[7].Cells["1"].Value);

                // Rows 3 and 9 only pick columns 7 and 12; every row of those columns takes the
                // copied value at its own position.
                Select(form, 3, 7, 9, 12);
                Popup(form, 0, 0, "Paste duplicate Cols");
                Assert.Equal(copiedColumn, Column(form, 7));
                Assert.Equal(copiedColumn, Column(form, 12));
                // Column 8, not selected, is untouched.
                Assert.Equal(1.18m, form.grid.Rows[1].Cells["8"].Value);
            }
            finally
            {
                form.Close();
            }
        }

        // a comma-decimal culture writes the edited value with a dot, as the file holds it
        [Theory]
        [InlineData("")]
        [InlineData("de-DE")]
        public void Save_writes_only_the_edited_number_of_the_edited_file(string culture)
        {
            MainForm form = Open();
            string clear = Path.Combine(Dir, "clear.xml"), rain = Path.Combine(Dir, "rain.xml");
            string clearText = File.ReadAllText(clear);
            // rain.xml is kept as bytes so that any rewrite at all fails the test.
            byte[] rainBytes = File.ReadAllBytes(rain);
            try
            {
                // Only the edit runs in the chosen culture; Save then writes the marked file.
                Stubs.InCulture(culture, () => Popup(form, 0, 3, "Update", 9.5m));
                form.btnSave.PerformClick();
            }
            finally
            {
                form.Close();
            }

            // Only the number at time 3 changes, written with a dot; TrimEnd leaves trailing
            // whitespace out of the comparison.
            Assert.Equal(clearText.Replace("1.02 1.03 1.04", "1.02 9.5 1.04").TrimEnd(), File.ReadAllText(clear).TrimEnd());
            // rain.xml was not edited, so it must stay the same byte for byte.
            Assert.Equal(rainBytes, File.ReadAllBytes(rain));
        }

        [Fact]
        public void Window_reloads_a_file_changed_from_outside()
        {
            MainForm form = Open();
            try
            {
                string rain = Path.Combine(Dir, "rain.xml");
                // Only this number changes, so the grid cell at time 1 shows whether the reload
                // happened.
                string changed = File.ReadAllText(rain).Replace("3 3.01 3.02", "3 8.88 3.02");
                // FileMonitor acts on every second event
                File.WriteAllText(rain, changed);
                File.WriteAllText(rain, changed);
                // Polls for up to 100 rounds of 100 ms, pumping messages each time so the
                // monitor's BeginInvoke reload can run on this thread.
                for (int i = 0; i < 100 && !8.88m.Equals(Cell(form, "rain", "GLOBAL", "sun_col_r", 1)); i++)
                {
                    System.Threading.Thread.Sleep(100);
                    Application.DoEvents();
                }
                // Fails if the reload did not happen within the wait.
                Assert.Equal(8.88m, Cell(form, "rain", "GLOBAL", "sun_col_r", 1));
            }
            finally
            {
                form.Close();
            }
        }
    }
}

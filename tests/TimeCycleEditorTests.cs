using System;
using System.Linq;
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
            Stubs.Copy("timecycle", Dir);
            MainForm form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        internal static DataGridViewRow Row(MainForm form, string timecycle, string region, string property)
        {
            return form.grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == timecycle
                && (string)r.Cells[1].Value == region && (string)r.Cells[2].Value == property);
        }

        internal static object Cell(MainForm form, string timecycle, string region, string property, int time)
        {
            return Row(form, timecycle, region, property).Cells[time.ToString()].Value;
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

                form.cbFileType.SelectedItem = TCFileType.PCFiles;
                Assert.Equal(6, form.grid.Rows.Count);
                Assert.Equal(7.05m, Cell(form, "clear", "GLOBAL", "sun_col_r", 5));
                Assert.Equal(new object[] { "GLOBAL", "URBAN" }, form.lbRegions.SelectedItems.Cast<object>());

                form.lbRegions.SetSelected(1, false);
                Assert.Equal(new[] { "GLOBAL" }, form.grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value).Distinct());
                form.lbTimes.SetSelected(5, false);
                Assert.False(form.grid.Columns.Contains("5"));
                Assert.Equal(3 + 12, form.grid.Columns.Count);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void Entry_splits_values_at_every_delimiter()
        {
            Assert.Equal(new[] { 1.5, 2, 3, 4, 5 }, new timecycleEntry("p", "1.5:2\t3#4  5").attrVals);
        }
    }
}

/*
 * Builds a pop-up editor for a DataGridView: a drop-down holding a four-decimal numeric box and
 * five buttons. A caller passes a point relative to the grid and a value to showCollmenu, which
 * loads the value into the box and opens the drop-down at that point on screen. Update raises
 * NumericChanged with the box's value, and the other four buttons raise CopyPasteClick tagged with
 * a CopyPasteMethods member. Every button hides the drop-down after its event handlers return, and
 * the grid must be assigned before the menu is shown.
 */
using System;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;

namespace TimeCycleEditor.userviews
{
    class DataGridViewColumnSelector
    {
        /// <summary>
        /// The grid the popup is placed against. It is null after the parameterless constructor
        /// until the DataGridView property is set, and showMenu dereferences it.
        /// </summary>
        private DataGridView mDataGridView;

        private NumericUpDown mNumericUpDown;
        
        private ToolStripDropDown mPopup;

        private MenuStrip mstrip;

        /// <summary>
        /// Raised only by the Update button, carrying the numeric box's value at the moment of the
        /// click.
        /// </summary>
        public event EventHandler<ValueChanged> NumericChanged;

        /// <summary>
        /// Raised by the Copy button and the three paste buttons; the event argument says which
        /// button was pressed.
        /// </summary>
        public event EventHandler<CopyPasteEvent> CopyPasteClick;

        public DataGridView DataGridView
        {
            get { return mDataGridView; }
            set { mDataGridView = value; }
        }
        
        internal class ValueChanged : EventArgs
        {
            private decimal mnewVal;
            /// <summary>
            /// The setter is private, so the value is fixed once the constructor stores it.
            /// </summary>
            public decimal newVal
            {
                get { return mnewVal; }
                private set { mnewVal = value; }
            }
            public ValueChanged(decimal currentVal)
            {
                mnewVal = currentVal;
            }
        }
        internal class CopyPasteEvent : EventArgs
        {
            public CopyPasteMethods CopyPasteType;

            public CopyPasteEvent(CopyPasteMethods pType)
            {
                CopyPasteType = pType;
            }
        }
        /// <summary>
        /// Button mapping: Copy sends pCopy, Paste into Selection sends pSelection, Paste duplicate
        /// Rows sends PRow, and Paste duplicate Cols sends pColumn.
        /// </summary>
        public enum CopyPasteMethods
        {
            pSelection,
            pColumn,
            PRow,
            pCopy
        };
        
        public void showCollmenu(Point location,object selVal)
        {
            // selVal must be a boxed decimal, because the unboxing cast throws
            // InvalidCastException for other boxed types such as double. It must also lie within
            // -10000 to 10000, or NumericUpDown.Value throws ArgumentOutOfRangeException. For
            // example, 1.5M opens the box showing 1.5000.
            mNumericUpDown.Value = (decimal)selVal;
            showMenu(location);
        }
        
        private DataGridView.HitTestInfo hitTest;

        private void showMenu(Point location)
        {

            // Records which cell or header lies under the point.
            hitTest = mDataGridView.HitTest(location.X, location.Y);
            // The point is in the grid's client coordinates, so it is converted with
            // PointToScreen, because ToolStripDropDown.Show(Point) expects screen coordinates.
            mPopup.Show(DataGridView.PointToScreen(new Point(location.X, location.Y)));
        }

        /// <summary>
        /// Builds the controls once. The same popup and numeric box are reused on every
        /// showCollmenu call, and each call overwrites the displayed value.
        /// </summary>
        public DataGridViewColumnSelector()
        {
            mNumericUpDown = new NumericUpDown();
            mNumericUpDown.DecimalPlaces = 4;
            // Arrow steps move by 0.1 while four decimals are kept, so 0.2500 steps up to 0.3500.
            mNumericUpDown.Increment = 0.1M;
            mNumericUpDown.Minimum = -10000M;
            mNumericUpDown.Maximum = 10000M;
            mNumericUpDown.Width = 120;

            // Hook it into a ToolStripControlHost.
            ToolStripControlHost host = new ToolStripControlHost(mNumericUpDown);
            host.Padding = Padding.Empty;
            host.Margin = Padding.Empty;
            host.AutoSize = false;

            // Create the drop down and add the control.
            mPopup = new ToolStripDropDown();
            mPopup.Padding = Padding.Empty;
            mPopup.Items.Add(host);

            // Each button is 120 wide to line up with the numeric box. Items appear in the order
            // they are added: box, Update, Copy, then the three paste buttons.
            Button btnOkButton = new Button();
            btnOkButton.Text = "Update";
            btnOkButton.Width = 120;
            btnOkButton.Font = new Font("Microsoft Sans Serif", 7, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnOkButton.FlatStyle = FlatStyle.Flat;
            btnOkButton.Click += btn_ok_Click;
            var btnhost = new ToolStripControlHost(btnOkButton);
            mPopup.Items.Add(btnhost);

            Button copybutton = new Button();
            copybutton.Text = "Copy";
            copybutton.Width = 120;
            copybutton.Font = new Font("Microsoft Sans Serif", 7, FontStyle.Regular, GraphicsUnit.Point, 0);
            copybutton.FlatStyle = FlatStyle.Flat;
            copybutton.Click += CopyButton_Click;
            var copyhost = new ToolStripControlHost(copybutton);
            mPopup.Items.Add(copyhost);

            Button pastebutton = new Button();
            pastebutton.Text = "Paste into Selection";
            pastebutton.Width = 120;
            pastebutton.Font = new Font("Microsoft Sans Serif", 7, FontStyle.Regular, GraphicsUnit.Point, 0);
            pastebutton.FlatStyle = FlatStyle.Flat;
            pastebutton.Click += PasteButton_Click;
            var psthost = new ToolStripControlHost(pastebutton);
            mPopup.Items.Add(psthost);

            Button pasteRowButton = new Button();
            pasteRowButton.Text = "Paste duplicate Rows";
            pasteRowButton.Width = 120;
            pasteRowButton.Font = new Font("Microsoft Sans Serif", 7, FontStyle.Regular, GraphicsUnit.Point, 0);
            pasteRowButton.FlatStyle = FlatStyle.Flat;
            pasteRowButton.Click += PasteRowsButton_Click;
            var pastehostRow = new ToolStripControlHost(pasteRowButton);
            mPopup.Items.Add(pastehostRow);
            
            Button pasteColsButton = new Button();
            pasteColsButton.Text = "Paste duplicate Cols";
            pasteColsButton.Width = 120;
            pasteColsButton.Font = new Font("Microsoft Sans Serif", 7, FontStyle.Regular, GraphicsUnit.Point, 0);
            pasteColsButton.FlatStyle = FlatStyle.Flat;
            pasteColsButton.Click += PasteColsButton_Click;
            var pastehostCols = new ToolStripControlHost(pasteColsButton);
            mPopup.Items.Add(pastehostCols);
        }
        public DataGridViewColumnSelector(DataGridView dgv) : this()
        {
            // This constructor first runs the parameterless one, so the popup already exists when
            // the grid is attached.
            DataGridView = dgv;
            
        }

        private void PasteColsButton_Click(object sender, EventArgs e)
        {
            // The event is raised synchronously, so the popup closes only after every subscriber
            // has returned.
            CopyPasteClick.Invoke(this, new CopyPasteEvent(CopyPasteMethods.pColumn));
            mPopup.Hide();
        }

        private void PasteRowsButton_Click(object sender, EventArgs e)
        {
            CopyPasteClick.Invoke(this, new CopyPasteEvent(CopyPasteMethods.PRow));
            mPopup.Hide();
        }

        private void PasteButton_Click(object sender, EventArgs e)
        {
            CopyPasteClick.Invoke(this, new CopyPasteEvent(CopyPasteMethods.pSelection));
            mPopup.Hide();
        }

        private void CopyButton_Click(object sender, EventArgs e)
        {
            CopyPasteClick.Invoke(this, new CopyPasteEvent(CopyPasteMethods.pCopy));
            mPopup.Hide();
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // The box is read at click time, so subscribers receive any arrow or typed edits made
            // after showCollmenu loaded the starting value.
            NumericChanged.Invoke(this,new ValueChanged(mNumericUpDown.Value));
            mPopup.Hide();
        }
    }
}

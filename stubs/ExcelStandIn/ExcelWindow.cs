// Stands in for Microsoft Excel's window: the menu bar and toolbars drawn from the command bars,
// the active workbook's sheets as tabs and the active sheet in a grid, so that a person can use
// the add-in. Changes made from other threads show on the next tick of a timer.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    internal class ExcelWindow : Form
    {
        private readonly Application app;
        private readonly MenuStrip menu = new MenuStrip();
        private readonly ToolStrip toolbars = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
        private readonly ToolStrip tabs = new ToolStrip { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden };
        private readonly TextBox formulaBar = new TextBox { Dock = DockStyle.Top, ReadOnly = true };
        private readonly DataGridView grid = new DataGridView();
        private readonly Timer timer = new Timer { Interval = 250 };
        private int changesSeen = -1, barChangesSeen = -1;
        private string tabsShown;
        private Worksheet shown;
        private bool quitting, showing;

        internal ExcelWindow(Application app)
        {
            this.app = app;
            Text = "Excel";
            Size = new Size(1000, 650);
            grid.Dock = DockStyle.Fill;
            grid.VirtualMode = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.RowHeadersWidth = 60;
            grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            grid.CellValueNeeded += (s, e) => e.Value = shown == null ? null : shown.Cells[e.RowIndex + 1, e.ColumnIndex + 1].Text;
            grid.CellValuePushed += (s, e) => Edit(new Range(shown, e.RowIndex + 1, e.ColumnIndex + 1, e.RowIndex + 1, e.ColumnIndex + 1), Convert.ToString(e.Value));
            grid.EditingControlShowing += (s, e) =>
            {
                // Editing shows the formula, as Excel does.
                if (e.Control is TextBox && grid.CurrentCell != null)
                    e.Control.Text = (string)shown.Cells[grid.CurrentCell.RowIndex + 1, grid.CurrentCell.ColumnIndex + 1].Formula;
            };
            grid.SelectionChanged += delegate { SelectionMoved(); };
            grid.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Delete && shown != null && !grid.ReadOnly && !grid.IsCurrentCellInEditMode)
                    Edit(shown.Selection, null);
            };
            ContextMenuStrip shift = new ContextMenuStrip();
            shift.Items.Add("Insert Rows", null, delegate { Shift(true, true); });
            shift.Items.Add("Delete Rows", null, delegate { Shift(true, false); });
            shift.Items.Add("Insert Columns", null, delegate { Shift(false, true); });
            shift.Items.Add("Delete Columns", null, delegate { Shift(false, false); });
            shift.Opening += (s, e) => e.Cancel = grid.ReadOnly;
            grid.ContextMenuStrip = shift;
            menu.Dock = toolbars.Dock = DockStyle.Top;
            Controls.Add(grid);
            Controls.Add(formulaBar);
            Controls.Add(toolbars);
            Controls.Add(menu);
            Controls.Add(tabs);
            MainMenuStrip = menu;
            timer.Tick += delegate { UpdateView(); };
            timer.Start();
            UpdateView();
        }

        /// <summary>Closes the window once the application has closed its workbooks.</summary>
        internal void Shut()
        {
            quitting = true;
            BeginInvoke((MethodInvoker)Close);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!quitting)
            {
                e.Cancel = true;
                app.Quit();
            }
            base.OnFormClosing(e);
        }

        internal void OpenFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Excel workbooks (*.xls)|*.xls|All files (*.*)|*.*" })
            {
                // The dialog offers only .xls files and all files, where Excel's Open dialog lists
                // many workbook formats.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    Try(() => app.Workbooks.Open(dialog.FileName));
            }
        }

        /// <summary>Save (Save As for a workbook never saved) or Save As, after BeforeSave, which may cancel.</summary>
        internal void SaveActive(bool saveAs)
        {
            Workbook book = app.ActiveWorkbook;
            if (book == null)
                return;
            saveAs |= book.path == null;
            if (book.RaiseBeforeSave(saveAs))
                return;
            string path = book.path;
            if (saveAs)
            {
                using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Excel workbooks (*.xls)|*.xls", FileName = book.Name })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                        return;
                    path = dialog.FileName;
                }
            }
            Try(() => book.SaveAs(path));
        }

        private void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // Any failure shows as a message box with the exception's message, where Excel
                // shows its own wording for each kind of error.
                MessageBox.Show(this, e.Message, "Excel");
            }
        }

        /// <summary>Sets the cells as typed (null clears them) and raises Change.</summary>
        private void Edit(Range target, string text)
        {
            Try(() => target.TypeText(text));
        }

        /// <summary>Inserts or deletes the selected rows or columns and raises Change for them.</summary>
        private void Shift(bool rows, bool insert)
        {
            Range target = rows ? shown.Selection.EntireRow : shown.Selection.EntireColumn;
            Try(() =>
            {
                if (insert)
                    target.Insert();
                else
                    target.Delete();
                target.ws.RaiseChange(target);
            });
        }

        /// <summary>Records the grid's selection as the sheet's and raises SelectionChange.</summary>
        private void SelectionMoved()
        {
            if (showing || shown == null || grid.SelectedCells.Count == 0)
                return;
            var cells = grid.SelectedCells.Cast<DataGridViewCell>().ToList();
            // A selection is kept as the single box from the topmost, leftmost selected cell to
            // the bottommost, rightmost one. For example, Ctrl-clicking A1 and C3 selects A1:C3,
            // where Excel would keep two separate areas.
            int[] box = { cells.Min(c => c.RowIndex) + 1, cells.Min(c => c.ColumnIndex) + 1, cells.Max(c => c.RowIndex) + 1, cells.Max(c => c.ColumnIndex) + 1 };
            if (box.SequenceEqual(shown.selection))
                return;
            Try(() => new Range(shown, box[0], box[1], box[2], box[3]).Select());
            UpdateFormulaBar();
        }

        private void UpdateFormulaBar()
        {
            Range cell = shown == null ? null : shown.Cells[shown.selection[0], shown.selection[1]];
            formulaBar.Text = cell == null ? "" : Xl.ColumnName(cell.Column) + cell.Row + "    " + cell.Formula;
        }

        /// <summary>Redraws what changed since the last tick.</summary>
        private void UpdateView()
        {
            if (CommandBars.Changes != barChangesSeen)
            {
                barChangesSeen = CommandBars.Changes;
                UpdateBars();
            }
            if (Application.Changes == changesSeen)
                return;
            changesSeen = Application.Changes;
            Workbook book = app.ActiveWorkbook;
            Worksheet sheet = book == null ? null : book.active;
            Text = book == null ? "Excel" : "Excel - " + book.Name;
            string tabsNow = book == null ? "" : String.Join("/", book.Sheets.Cast<Worksheet>().Where(s => s.Visible == XlSheetVisibility.xlSheetVisible)
                .Select(s => (s == sheet ? "*" : "") + s.Name));
            if (tabsNow != tabsShown)
            {
                tabsShown = tabsNow;
                tabs.Items.Clear();
                foreach (Worksheet tab in book == null ? new Worksheet[0] : book.Sheets.Cast<Worksheet>().Where(s => s.Visible == XlSheetVisibility.xlSheetVisible))
                {
                    Worksheet target = tab;
                    tabs.Items.Add(new ToolStripButton(tab.Name, null, delegate { Try(target.Activate); }) { Checked = tab == sheet });
                }
            }
            showing = true;
            try
            {
                if (sheet == null)
                {
                    grid.RowCount = 0;
                    grid.ColumnCount = 0;
                    shown = null;
                    return;
                }
                Range used = sheet.UsedRange;
                // The grid has the used rows plus 20, at least 100, and the used columns plus 5,
                // at least 26, each capped at the sheet's limits. Excel instead lets the user
                // scroll to the sheet's last row and column.
                int rows = Math.Min(Xl.MaxRows, Math.Max(100, used.R2 + 20)), cols = Math.Min(Xl.MaxCols, Math.Max(26, used.C2 + 5));
                if (grid.ColumnCount != cols)
                {
                    int old = grid.ColumnCount;
                    grid.ColumnCount = cols;
                    for (int c = old; c < cols; c++)
                    {
                        grid.Columns[c].HeaderText = Xl.ColumnName(c + 1);
                        grid.Columns[c].SortMode = DataGridViewColumnSortMode.NotSortable;
                    }
                }
                if (grid.RowCount != rows)
                {
                    int old = grid.RowCount;
                    grid.RowCount = rows;
                    for (int r = old; r < rows; r++)
                        grid.Rows[r].HeaderCell.Value = (r + 1).ToString();
                }
                grid.ReadOnly = sheet.ProtectContents;
                if (sheet != shown)
                {
                    shown = sheet;
                    grid.ClearSelection();
                    int row = Math.Min(sheet.selection[0], rows) - 1, col = Math.Min(sheet.selection[1], cols) - 1;
                    grid.CurrentCell = grid[col, row];
                    for (int r = row; r < Math.Min(sheet.selection[2], rows); r++)
                        for (int c = col; c < Math.Min(sheet.selection[3], cols); c++)
                            grid[c, r].Selected = true;
                }
                grid.Invalidate();
                UpdateFormulaBar();
            }
            finally
            {
                showing = false;
            }
        }

        /// <summary>Draws the menu bar and the toolbars from the visible command bars; a click raises the button's Click.</summary>
        private void UpdateBars()
        {
            menu.Items.Clear();
            toolbars.Items.Clear();
            foreach (CommandBar bar in app.CommandBars)
            {
                if (!bar.Visible)
                    continue;
                if (!bar.IsMenuBar && toolbars.Items.Count > 0)
                    toolbars.Items.Add(new ToolStripSeparator());
                AddControls(bar.IsMenuBar ? menu.Items : toolbars.Items, bar.Controls, bar.IsMenuBar, bar.Enabled);
            }
            // This Window menu only lists the open workbooks and switches between them, unlike
            // Excel's, which also has commands such as New Window and Arrange.
            ToolStripMenuItem windows = new ToolStripMenuItem("&Window");
            windows.DropDownItems.Add("-");
            windows.DropDownOpening += delegate
            {
                windows.DropDownItems.Clear();
                foreach (Workbook book in app.Books())
                {
                    Workbook target = book;
                    windows.DropDownItems.Add(new ToolStripMenuItem(book.Name, null, delegate { Try(target.Activate); }) { Checked = book == app.ActiveWorkbook });
                }
            };
            menu.Items.Add(windows);
        }

        private void AddControls(ToolStripItemCollection items, CommandBarControls controls, bool inMenu, bool enabled)
        {
            foreach (CommandBarControl control in controls)
            {
                if (!control.Visible)
                    continue;
                if (control.BeginGroup && items.Count > 0)
                    items.Add(new ToolStripSeparator());
                // A button's Style is not used. It always shows its caption, or its tooltip text
                // when the caption is empty, where Excel would show only the picture for an
                // icon-only button.
                string caption = control.Caption != "" ? control.Caption : control.TooltipText;
                ToolStripItem item;
                CommandBarPopup popup = control as CommandBarPopup;
                if (popup != null)
                {
                    ToolStripDropDownItem dropDown = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem(caption) : new ToolStripDropDownButton(caption);
                    AddControls(dropDown.DropDownItems, popup.Controls, true, true);
                    item = dropDown;
                }
                else
                {
                    CommandBarButton button = (CommandBarButton)control;
                    EventHandler click = delegate { Try(button.Execute); };
                    item = inMenu ? (ToolStripItem)new ToolStripMenuItem(caption, null, click) : new ToolStripButton(caption, null, click);
                }
                item.ToolTipText = control.TooltipText;
                item.Enabled = enabled && control.Enabled;
                items.Add(item);
            }
        }
    }
}

/*
 * Fills a list with the workbook's visible sheets, leaving out the Config sheet. The Link button
 * opens OpenEditGridFileDialog in read-write mode and hands it linkWorksheet as the callback. The
 * callback finds the picked online sheet and writes a linked-sheet row on the Config sheet,
 * creating that sheet hidden if needed. The new entry is added to the shared ConfigTable, the
 * mapping form is refreshed, and the dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RenleTec.API.Client;
using EvbeDex.Entity;
using EvbeDex.Interface;
using EvbeDex.RenleTec;
using Excel = Microsoft.Office.Interop.Excel;

namespace EvbeDex
{
    /// <summary>
    /// Links a worksheet of the workbook to an EditGrid worksheet, picked in the open dialog, as a
    /// linked sheet entry (type 3) on the Config sheet.
    /// </summary>
    public class CreateLinkageDialog : Form
    {
        /// <summary>
        /// Read from the add-in's static field when the dialog is built, so the add-in must have
        /// set it first.
        /// </summary>
        private ExcelService excelService = EditGridExcelAddin.excelService;
        private Excel.Workbook workbook;
        private EditGridSession egSession;
        private EditGridMenu egMenu;

        private Label worksheetLabel;
        private ComboBox worksheetComboBox;
        private Button linkButton;
        private Button cancelButton;

        public CreateLinkageDialog(Excel.Workbook workbook, EditGridSession session, EditGridMenu menu)
        {
            this.workbook = workbook;
            this.egSession = session;
            this.egMenu = menu;
            InitializeComponent();
            foreach (Excel.Worksheet ws in workbook.Worksheets)
            {
                if (ws.Visible == Excel.XlSheetVisibility.xlSheetVisible && !ws.Name.Equals(EditGridExcelAddin.CONFIG_SHEET_NAME))
                    worksheetComboBox.Items.Add(ws.Name);
            }
            // With no eligible sheet nothing is selected, so linkButton_Click returns without
            // opening the picker.
            if (worksheetComboBox.Items.Count > 0)
                worksheetComboBox.SelectedIndex = 0;
        }

        private void InitializeComponent()
        {
            this.worksheetLabel = new Label();
            this.worksheetComboBox = new ComboBox();
            this.linkButton = new Button();
            this.cancelButton = new Button();

            this.worksheetLabel.AutoSize = true;
            this.worksheetLabel.Location = new Point(12, 16);
            this.worksheetLabel.Text = "Worksheet:";

            this.worksheetComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.worksheetComboBox.Location = new Point(84, 12);
            this.worksheetComboBox.Size = new Size(228, 21);

            this.linkButton.Location = new Point(116, 46);
            this.linkButton.Size = new Size(115, 23);
            this.linkButton.Text = "Link to EditGrid ...";
            this.linkButton.Click += new EventHandler(this.linkButton_Click);

            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(237, 46);
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.Text = "Cancel";

            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(324, 81);
            this.Controls.Add(this.worksheetLabel);
            this.Controls.Add(this.worksheetComboBox);
            this.Controls.Add(this.linkButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add Linkage";
        }

        private void linkButton_Click(object sender, EventArgs e)
        {
            if (worksheetComboBox.SelectedItem == null)
                return;
            // The picker calls linkWorksheet with the chosen resource path while it is still open,
            // so errors thrown there surface in the picker.
            OpenEditGridFileDialog openDialog = new OpenEditGridFileDialog("Link to EditGrid Worksheet", "Link", egSession, egMenu,
                new EvbeDex.Controller.EditGridProcessController.ProcessDelegate(linkWorksheet), true, OpenEditGridFileDialog.READ_WRITE_MODE);
            openDialog.ShowDialog();
        }

        /// <summary>
        /// Takes the resource path of the picked EditGrid worksheet; its first three parts name
        /// the spreadsheet. Errors reach the open dialog, which shows them.
        /// </summary>
        private void linkWorksheet(string resourcePath)
        {
            Excel.Worksheet ws = excelService.GetWorksheetBySheetname(workbook, (string)worksheetComboBox.SelectedItem);
            // For a path with parts p0/p1/p2/p3, the spreadsheet is looked up by "p0/p1/p2", and
            // the full path is then matched against that spreadsheet's sheets.
            string[] splittedResourcePath = resourcePath.Split('/');
            Spreadsheet spreadsheet = egSession.GetSpreadsheetByResourcePath(splittedResourcePath[0] + "/" + splittedResourcePath[1] + "/" + splittedResourcePath[2]);
            Sheet sheet = null;
            // Every sheet is checked, so if two share the path the last one is used; no match
            // leaves sheet null and throws.
            foreach (Sheet sh in spreadsheet.GetSheets())
            {
                if (sh.ResourcePath.Equals(resourcePath))
                    sheet = sh;
            }
            if (sheet == null)
                throw new Exception("Sorry we got problem linking the selected EditGrid worksheet, please try again later");

            Excel.Worksheet configSheet = excelService.GetWorksheetBySheetname(workbook, EditGridExcelAddin.CONFIG_SHEET_NAME);
            if (configSheet == null)
                configSheet = excelService.AddWorksheet(workbook, EditGridExcelAddin.CONFIG_SHEET_NAME, Excel.XlSheetVisibility.xlSheetHidden, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            // An apostrophe in the name is doubled inside the quoted sheet reference.
            string quotedName = ws.Name.Replace("'", "''");
            // The region corners are CELL formulas rather than fixed text, so Excel keeps them
            // pointing at the sheet if it is renamed. The bottom corner is column IV on the
            // sheet's last row; with 65536 rows that is IV65536.
            ConfigEntry entry = excelService.AddEntryOnConfigSheet(configSheet, egSession, "Linked Sheet / " + ws.Name, ConfigEntry.LINKED_SHEET,
                "=CELL(\"address\", '" + quotedName + "'!A1)", "=CELL(\"row\", '" + quotedName + "'!A1)", "=CELL(\"col\", '" + quotedName + "'!A1)",
                "=CELL(\"row\", '" + quotedName + "'!IV" + ws.Cells.Rows.Count + ")",
                "=CELL(\"col\", '" + quotedName + "'!IV" + ws.Cells.Rows.Count + ")",
                spreadsheet.SpreadsheetId, sheet.SheetId, false, false, true);
            // These fields are set on the returned entry after its row is written.
            entry.BookName = workbook.Name;
            entry.SheetName = ws.Name;
            entry.SetWorkSheet(ws);
            entry.Workbook = workbook;
            entry.BookRevId = spreadsheet.SpreadsheetRevisionId;
            // Adding the entry tells the publish dialog to reload its list.
            EditGridExcelAddin.ConfigTable.addEntry(entry);
            // Refreshing before Close lets the mapping form show the new linkage at once.
            egMenu.RefreshManageMappingForm();
            Close();
        }
    }
}

/*
 * Shows a mapping's name, status, permission and remarks, plus its Excel and EditGrid spreadsheet
 * and range, as read-only labels. The value labels are public and start as "value", so whoever
 * opens the dialog fills them in before showing it. The only action is OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvbeDex
{
    public class MappingPropertiesDialog : Form
    {
        private System.ComponentModel.IContainer components = null;
        public Label MappingName;
        public Label MappingStatus;
        public Label MappingPemisson;
        private GroupBox OnEditGridProperties;
        public Label EditGridRange;
        private Label label2;
        public Label EditGridWorksheet;
        private Button OkButton;
        public Label MappingNameValue;
        public Label MappingStatusValue;
        public Label mappingPermissionValue;
        public Label EditGridRangeValue;
        public Label EditGridSheetValue;
        public Label EditGridOwnerValue;
        public Label mappingRemarks;
        public Label mappingRemarksValue;
        public Label ExcelWorksheet;
        public Label ExcelRange;
        public Label ExcelSpreadSheetValue;
        public Label ExcelRangeValue;
        private GroupBox OnExcelProperties;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MappingPropertiesDialog));
            this.MappingName = new System.Windows.Forms.Label();
            this.MappingStatus = new System.Windows.Forms.Label();
            this.MappingPemisson = new System.Windows.Forms.Label();
            this.OnEditGridProperties = new System.Windows.Forms.GroupBox();
            this.EditGridRangeValue = new System.Windows.Forms.Label();
            this.EditGridSheetValue = new System.Windows.Forms.Label();
            this.EditGridOwnerValue = new System.Windows.Forms.Label();
            this.EditGridWorksheet = new System.Windows.Forms.Label();
            this.EditGridRange = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.OkButton = new System.Windows.Forms.Button();
            this.MappingNameValue = new System.Windows.Forms.Label();
            this.MappingStatusValue = new System.Windows.Forms.Label();
            this.mappingPermissionValue = new System.Windows.Forms.Label();
            this.mappingRemarks = new System.Windows.Forms.Label();
            this.mappingRemarksValue = new System.Windows.Forms.Label();
            this.ExcelWorksheet = new System.Windows.Forms.Label();
            this.ExcelRange = new System.Windows.Forms.Label();
            this.ExcelSpreadSheetValue = new System.Windows.Forms.Label();
            this.ExcelRangeValue = new System.Windows.Forms.Label();
            this.OnExcelProperties = new System.Windows.Forms.GroupBox();
            this.OnEditGridProperties.SuspendLayout();
            this.OnExcelProperties.SuspendLayout();
            this.SuspendLayout();
            // 
            // MappingName
            // 
            this.MappingName.AutoSize = true;
            this.MappingName.Location = new System.Drawing.Point(16, 17);
            this.MappingName.Name = "MappingName";
            this.MappingName.Size = new System.Drawing.Size(38, 13);
            this.MappingName.TabIndex = 0;
            this.MappingName.Text = "Name:";
            // 
            // MappingStatus
            // 
            this.MappingStatus.AutoSize = true;
            this.MappingStatus.Location = new System.Drawing.Point(16, 40);
            this.MappingStatus.Name = "MappingStatus";
            this.MappingStatus.Size = new System.Drawing.Size(40, 13);
            this.MappingStatus.TabIndex = 1;
            this.MappingStatus.Text = "Status:";
            // 
            // MappingPemisson
            // 
            this.MappingPemisson.AutoSize = true;
            this.MappingPemisson.Location = new System.Drawing.Point(16, 62);
            this.MappingPemisson.Name = "MappingPemisson";
            this.MappingPemisson.Size = new System.Drawing.Size(60, 13);
            this.MappingPemisson.TabIndex = 2;
            this.MappingPemisson.Text = "Permission:";
            // 
            // OnEditGridProperties
            // 
            this.OnEditGridProperties.Controls.Add(this.EditGridRangeValue);
            this.OnEditGridProperties.Controls.Add(this.EditGridSheetValue);
            this.OnEditGridProperties.Controls.Add(this.EditGridOwnerValue);
            this.OnEditGridProperties.Controls.Add(this.EditGridWorksheet);
            this.OnEditGridProperties.Controls.Add(this.EditGridRange);
            this.OnEditGridProperties.Controls.Add(this.label2);
            this.OnEditGridProperties.Location = new System.Drawing.Point(12, 204);
            this.OnEditGridProperties.Name = "OnEditGridProperties";
            this.OnEditGridProperties.Size = new System.Drawing.Size(351, 117);
            this.OnEditGridProperties.TabIndex = 6;
            this.OnEditGridProperties.TabStop = false;
            this.OnEditGridProperties.Text = "EditGrid";
            // 
            // EditGridRangeValue
            // 
            this.EditGridRangeValue.AutoSize = true;
            this.EditGridRangeValue.Location = new System.Drawing.Point(94, 84);
            this.EditGridRangeValue.Name = "EditGridRangeValue";
            this.EditGridRangeValue.Size = new System.Drawing.Size(33, 13);
            this.EditGridRangeValue.TabIndex = 15;
            this.EditGridRangeValue.Text = "value";
            // 
            // EditGridSheetValue
            // 
            this.EditGridSheetValue.AutoSize = true;
            this.EditGridSheetValue.Location = new System.Drawing.Point(94, 57);
            this.EditGridSheetValue.Name = "EditGridSheetValue";
            this.EditGridSheetValue.Size = new System.Drawing.Size(33, 13);
            this.EditGridSheetValue.TabIndex = 14;
            this.EditGridSheetValue.Text = "value";
            // 
            // EditGridOwnerValue
            // 
            this.EditGridOwnerValue.AutoSize = true;
            this.EditGridOwnerValue.Location = new System.Drawing.Point(94, 29);
            this.EditGridOwnerValue.Name = "EditGridOwnerValue";
            this.EditGridOwnerValue.Size = new System.Drawing.Size(33, 13);
            this.EditGridOwnerValue.TabIndex = 13;
            this.EditGridOwnerValue.Text = "value";
            // 
            // EditGridWorksheet
            // 
            this.EditGridWorksheet.AutoSize = true;
            this.EditGridWorksheet.Location = new System.Drawing.Point(13, 57);
            this.EditGridWorksheet.Name = "EditGridWorksheet";
            this.EditGridWorksheet.Size = new System.Drawing.Size(70, 13);
            this.EditGridWorksheet.TabIndex = 6;
            this.EditGridWorksheet.Text = "Spreadsheet:";
            // 
            // EditGridRange
            // 
            this.EditGridRange.AutoSize = true;
            this.EditGridRange.Location = new System.Drawing.Point(13, 84);
            this.EditGridRange.Name = "EditGridRange";
            this.EditGridRange.Size = new System.Drawing.Size(42, 13);
            this.EditGridRange.TabIndex = 5;
            this.EditGridRange.Text = "Range:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 29);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Owner:";
            // 
            // OkButton
            // 
            this.OkButton.Location = new System.Drawing.Point(143, 327);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(93, 29);
            this.OkButton.TabIndex = 7;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // MappingNameValue
            // 
            this.MappingNameValue.AutoSize = true;
            this.MappingNameValue.Location = new System.Drawing.Point(105, 17);
            this.MappingNameValue.Name = "MappingNameValue";
            this.MappingNameValue.Size = new System.Drawing.Size(33, 13);
            this.MappingNameValue.TabIndex = 8;
            this.MappingNameValue.Text = "value";
            // 
            // MappingStatusValue
            // 
            this.MappingStatusValue.AutoSize = true;
            this.MappingStatusValue.Location = new System.Drawing.Point(105, 40);
            this.MappingStatusValue.Name = "MappingStatusValue";
            this.MappingStatusValue.Size = new System.Drawing.Size(33, 13);
            this.MappingStatusValue.TabIndex = 9;
            this.MappingStatusValue.Text = "value";
            // 
            // mappingPermissionValue
            // 
            this.mappingPermissionValue.AutoSize = true;
            this.mappingPermissionValue.Location = new System.Drawing.Point(105, 62);
            this.mappingPermissionValue.Name = "mappingPermissionValue";
            this.mappingPermissionValue.Size = new System.Drawing.Size(33, 13);
            this.mappingPermissionValue.TabIndex = 10;
            this.mappingPermissionValue.Text = "value";
            // 
            // mappingRemarks
            // 
            this.mappingRemarks.AutoSize = true;
            this.mappingRemarks.Location = new System.Drawing.Point(16, 89);
            this.mappingRemarks.Name = "mappingRemarks";
            this.mappingRemarks.Size = new System.Drawing.Size(52, 13);
            this.mappingRemarks.TabIndex = 11;
            this.mappingRemarks.Text = "Remarks:";
            // 
            // mappingRemarksValue
            // 
            this.mappingRemarksValue.AutoSize = true;
            this.mappingRemarksValue.Location = new System.Drawing.Point(105, 89);
            this.mappingRemarksValue.Name = "mappingRemarksValue";
            this.mappingRemarksValue.Size = new System.Drawing.Size(33, 13);
            this.mappingRemarksValue.TabIndex = 12;
            this.mappingRemarksValue.Text = "value";
            // 
            // ExcelWorksheet
            // 
            this.ExcelWorksheet.AutoSize = true;
            this.ExcelWorksheet.Location = new System.Drawing.Point(13, 26);
            this.ExcelWorksheet.Name = "ExcelWorksheet";
            this.ExcelWorksheet.Size = new System.Drawing.Size(70, 13);
            this.ExcelWorksheet.TabIndex = 4;
            this.ExcelWorksheet.Text = "Spreadsheet:";
            // 
            // ExcelRange
            // 
            this.ExcelRange.AutoSize = true;
            this.ExcelRange.Location = new System.Drawing.Point(13, 56);
            this.ExcelRange.Name = "ExcelRange";
            this.ExcelRange.Size = new System.Drawing.Size(42, 13);
            this.ExcelRange.TabIndex = 5;
            this.ExcelRange.Text = "Range:";
            // 
            // ExcelSpreadSheetValue
            // 
            this.ExcelSpreadSheetValue.AutoSize = true;
            this.ExcelSpreadSheetValue.Location = new System.Drawing.Point(94, 26);
            this.ExcelSpreadSheetValue.Name = "ExcelSpreadSheetValue";
            this.ExcelSpreadSheetValue.Size = new System.Drawing.Size(33, 13);
            this.ExcelSpreadSheetValue.TabIndex = 11;
            this.ExcelSpreadSheetValue.Text = "value";
            // 
            // ExcelRangeValue
            // 
            this.ExcelRangeValue.AutoSize = true;
            this.ExcelRangeValue.Location = new System.Drawing.Point(94, 56);
            this.ExcelRangeValue.Name = "ExcelRangeValue";
            this.ExcelRangeValue.Size = new System.Drawing.Size(33, 13);
            this.ExcelRangeValue.TabIndex = 12;
            this.ExcelRangeValue.Text = "value";
            // 
            // OnExcelProperties
            // 
            this.OnExcelProperties.Controls.Add(this.ExcelRangeValue);
            this.OnExcelProperties.Controls.Add(this.ExcelSpreadSheetValue);
            this.OnExcelProperties.Controls.Add(this.ExcelRange);
            this.OnExcelProperties.Controls.Add(this.ExcelWorksheet);
            this.OnExcelProperties.Location = new System.Drawing.Point(12, 120);
            this.OnExcelProperties.Name = "OnExcelProperties";
            this.OnExcelProperties.Size = new System.Drawing.Size(351, 78);
            this.OnExcelProperties.TabIndex = 3;
            this.OnExcelProperties.TabStop = false;
            this.OnExcelProperties.Text = "Excel ";
            // 
            // MappingPropertiesDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(373, 368);
            this.Controls.Add(this.mappingRemarksValue);
            this.Controls.Add(this.mappingRemarks);
            this.Controls.Add(this.mappingPermissionValue);
            this.Controls.Add(this.MappingStatusValue);
            this.Controls.Add(this.MappingNameValue);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.OnEditGridProperties);
            this.Controls.Add(this.OnExcelProperties);
            this.Controls.Add(this.MappingPemisson);
            this.Controls.Add(this.MappingStatus);
            this.Controls.Add(this.MappingName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(383, 404);
            this.Name = "MappingPropertiesDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Mapping Properties";
            this.OnEditGridProperties.ResumeLayout(false);
            this.OnEditGridProperties.PerformLayout();
            this.OnExcelProperties.ResumeLayout(false);
            this.OnExcelProperties.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public MappingPropertiesDialog()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // For a modal dialog, setting DialogResult ends ShowDialog with OK. Hide keeps the
            // instance so it can be filled again and reused.
            DialogResult = DialogResult.OK;
            Hide();
        }
    }
}

/*
 * Lets the user manage mappings in a checked list whose rows are expected to match
 * orderedEntryArray position for position. Ticking or unticking a row calls EnableEntry or
 * DisableEntry on the ConfigEntry at the same index. Delete removes the entry from both lists at
 * the same index, Property passes the selected index to the controller, and Subscribe hands off to
 * editGridMenu. A refused tick is undone later through the one-shot onSelectedIndexChange hook.
 * Close, or Escape through CancelButton, hides the form with a Cancel result.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvbeDex.Entity;
using EvbeDex.Interface;
using log4net;

namespace EvbeDex
{
    public class ManageMappingForm : Form
    {
        public delegate void SelectedIndexChangeHandler();
        private static readonly ILog logger = LogManager.GetLogger(typeof(ManageMappingForm));

        private Button NewMappingButton;
        private Button PropertyButton;
        private Button DeleteButton;
        private Button CloseDialogButton;
        private IContainer components = null;
        /// <summary>
        /// contains all configuration entry that is currently active in a particular document
        /// </summary>
        public ArrayList orderedEntryArray = new ArrayList();
        private Label label1;
        /// <summary>
        /// A listbox consists of ConfigEntry
        /// </summary>
       public CheckedListBox mappingListBox;
        private ManageMappingFormController controller;
        private EditGridMenu editGridMenu;
        /// <summary>
        /// A one-shot hook that SelectedIndexChanged runs if it is set. ItemCheck installs it to
        /// reverse a tick that EnableEntry refused.
        /// </summary>
        public SelectedIndexChangeHandler onSelectedIndexChange;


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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManageMappingForm));
            this.NewMappingButton = new System.Windows.Forms.Button();
            this.PropertyButton = new System.Windows.Forms.Button();
            this.DeleteButton = new System.Windows.Forms.Button();
            this.CloseDialogButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.mappingListBox = new System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();
            // 
            // NewMappingButton
            // 
            this.NewMappingButton.Location = new System.Drawing.Point(296, 32);
            this.NewMappingButton.Name = "NewMappingButton";
            this.NewMappingButton.Size = new System.Drawing.Size(83, 25);
            this.NewMappingButton.TabIndex = 0;
            this.NewMappingButton.Text = "Subscribe";
            this.NewMappingButton.UseVisualStyleBackColor = true;
            this.NewMappingButton.Click += new System.EventHandler(this.NewMappingButton_Click);
            // 
            // PropertyButton
            // 
            this.PropertyButton.Location = new System.Drawing.Point(296, 62);
            this.PropertyButton.Name = "PropertyButton";
            this.PropertyButton.Size = new System.Drawing.Size(83, 25);
            this.PropertyButton.TabIndex = 1;
            this.PropertyButton.Text = "Property";
            this.PropertyButton.UseVisualStyleBackColor = true;
            this.PropertyButton.Click += new System.EventHandler(this.PropertyButton_Click);
            // 
            // DeleteButton
            // 
            this.DeleteButton.Location = new System.Drawing.Point(296, 92);
            this.DeleteButton.Name = "DeleteButton";
            this.DeleteButton.Size = new System.Drawing.Size(83, 25);
            this.DeleteButton.TabIndex = 2;
            this.DeleteButton.Text = "Delete";
            this.DeleteButton.UseVisualStyleBackColor = true;
            this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
            // 
            // CloseDialogButton
            // 
            this.CloseDialogButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseDialogButton.Location = new System.Drawing.Point(296, 358);
            this.CloseDialogButton.Name = "CloseDialogButton";
            this.CloseDialogButton.Size = new System.Drawing.Size(83, 25);
            this.CloseDialogButton.TabIndex = 3;
            this.CloseDialogButton.Text = "Close";
            this.CloseDialogButton.UseVisualStyleBackColor = true;
            this.CloseDialogButton.Click += new System.EventHandler(this.CloseDialogButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Mappings:";
            // 
            // mappingListBox
            // 
            this.mappingListBox.FormattingEnabled = true;
            this.mappingListBox.Location = new System.Drawing.Point(13, 32);
            this.mappingListBox.Name = "mappingListBox";
            this.mappingListBox.Size = new System.Drawing.Size(276, 319);
            this.mappingListBox.TabIndex = 6;
            this.mappingListBox.ThreeDCheckBoxes = true;
            this.mappingListBox.SelectedIndexChanged += new System.EventHandler(this.mappingListBox_SelectedIndexChanged);
            this.mappingListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.mappingListBox_ItemCheck);
            // 
            // ManageMappingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.CloseDialogButton;
            this.ClientSize = new System.Drawing.Size(390, 395);
            this.Controls.Add(this.mappingListBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.CloseDialogButton);
            this.Controls.Add(this.DeleteButton);
            this.Controls.Add(this.PropertyButton);
            this.Controls.Add(this.NewMappingButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManageMappingForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Manage Mappings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public ManageMappingForm(EditGridMenu editGridMenu, ManageMappingFormController controller)
        {
            InitializeComponent();
            this.editGridMenu = editGridMenu;
            this.controller = controller;
        }

        private void CloseDialogButton_Click(object sender, EventArgs e)
        {
            // Hiding instead of closing keeps the list and its entries for the next time the form
            // is shown. Escape reaches this handler as well, because CloseDialogButton is the
            // form's CancelButton.
            this.DialogResult = DialogResult.Cancel;
            this.Hide();
        }

        private void NewMappingButton_Click(object sender, EventArgs e)
        {
            editGridMenu.DisplaySubscribeSheetForm();
        }

        private void mappingListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            bool enabled;

            // Compares CheckState values, where Unchecked is 0 and Checked is 1. Unchecked to
            // Checked (0 < 1) tries to enable the entry. Checked to Unchecked (1 > 0) falls
            // through to DisableEntry.
            if (e.CurrentValue < e.NewValue)
            {
                enabled = ((ConfigEntry)orderedEntryArray[e.Index]).EnableEntry();//search and get the ConfigEntry Object from this indict value
                if (!enabled)
                {
                    // The new check state is applied only after ItemCheck returns, so the refused
                    // tick is undone once, on the next selection change, where its entry then is.
                    ConfigEntry refusedEntry = (ConfigEntry)orderedEntryArray[e.Index];
                    // The hook clears itself first so it runs only once. It finds the entry again
                    // with IndexOf because a delete may have moved it. The untick it performs
                    // raises ItemCheck again, this time as Checked to Unchecked, which calls
                    // DisableEntry on that entry.
                    onSelectedIndexChange = delegate()
                    {
                        onSelectedIndexChange = null;
                        int index = orderedEntryArray.IndexOf(refusedEntry);
                        if (index != -1)
                            mappingListBox.SetItemChecked(index, false);
                    };
                }
            }
            else
            {
                ((ConfigEntry)orderedEntryArray[e.Index]).DisableEntry();
            }
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            int index;

            index = mappingListBox.SelectedIndex;

            if (index != -1)
            {
                ((ConfigEntry)orderedEntryArray[index]).DeleteEntry();
                // DeleteEntry runs on the entry before removal. Both collections then lose the
                // same index, which keeps the rows of the list box matched to the entries.
                orderedEntryArray.RemoveAt(index);
                mappingListBox.Items.RemoveAt(index);
                mappingListBox.Refresh(); 
            }
        }

        private void PropertyButton_Click(object sender, EventArgs e)
        {
            int index;

            index = mappingListBox.SelectedIndex;
            if (index != -1)
            {
                // Passes a position, not an entry, so the controller must resolve it against the
                // same ordering as orderedEntryArray.
                controller.ShowMappingProperties(index);
            }
        }

        private void mappingListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (onSelectedIndexChange != null)
            {
                onSelectedIndexChange();
            }
        }
    }
}

/*
 * Drives the form that lists a workbook's mappings and the dialog that shows one mapping's
 * details. ShowForm creates the form, fills it through InitializeForm and shows it modally;
 * Refresh fills it again while it is visible. InitializeForm reads the config entries for the
 * current workbook, lists the visible ones and deletes entries whose worksheet is gone.
 * ShowMappingProperties takes a list position and looks up the entry in the array that
 * InitializeForm filled in the same order. It then adds online details from the session.
 */
using System;
using EvbeDex.Interface;
using log4net;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Core;
using RenleTec.API.Client;
using EvbeDex.Entity;
using EvbeDex.Utils;
using System.Windows.Forms;

namespace EvbeDex.Interface
{
    public class ManageMappingFormController
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ManageMappingFormController));

        private EditGridMenu editGridMenu;
        private ManageMappingForm manageMappingForm;
        private MappingPropertiesDialog propertiesDialog;

        public ManageMappingFormController(EditGridMenu menu)
        {
            editGridMenu = menu;
        }

        public void ShowForm()
        {
            manageMappingForm = new ManageMappingForm(this.editGridMenu,this);
            InitializeForm();
            manageMappingForm.ShowDialog();

         }

        /// <summary>
        /// ShowForm must run first, since manageMappingForm is only created there.
        /// </summary>
        public void Refresh()
        {
            if (manageMappingForm.Visible)
                InitializeForm();
        }

        private void InitializeForm()
        {
            List<ConfigEntry> configEntryList = EditGridExcelAddin.ConfigTable.getBookEntryList(editGridMenu.getCurrentWorkbook());

            
            //Filter out all non-visible Map
            ArrayList visibleMappings = new ArrayList();
            ArrayList corruptedMappings = new ArrayList();

            // A null entry list is treated as empty, which leaves the list box empty.
            for (int i = 0; configEntryList != null && i < configEntryList.Count; i++)
            {
                ConfigEntry entry = configEntryList[i];
                // The missing-worksheet check comes first, so a broken entry is never listed even
                // when it is marked Visible.
                if (entry.isWorksheetNotFound())
                {
                    corruptedMappings.Add(entry);
                }
                else if (entry.Visible)
                {
                    visibleMappings.Add(entry);
                }

            }

            // orderedEntryArray and the list box are filled in the same order, so list item i is
            // entry i; ShowMappingProperties relies on this to turn a list index into its entry.
            manageMappingForm.orderedEntryArray.Clear();
            manageMappingForm.orderedEntryArray.AddRange(visibleMappings);

            manageMappingForm.mappingListBox.Items.Clear();
            for (int i = 0; i < visibleMappings.Count; i++)
            {
                ConfigEntry entry = (ConfigEntry)visibleMappings[i];
                //Update the status
                entry.UpdateMappingStatus();

                // An enabled read-only entry shows as, for example, "Budget (Read-Only)"; a
                // disabled entry shows its plain name whatever ReadOnly says.
                String mappingName = entry.ReadOnly && !entry.Disabled? entry.Name + " (Read-Only)" : entry.Name;
               
                manageMappingForm.mappingListBox.Items.Add(mappingName);
                // After the Clear above, item i was just added at index i, so SetItemChecked(i)
                // checks that entry; disabled entries stay unchecked.
                if (!entry.Disabled)
                    manageMappingForm.mappingListBox.SetItemChecked(i, true);

            }

            // Broken entries are deleted only after the list is built, and they were never added
            // to it.
            foreach (ConfigEntry corruptedEntry in corruptedMappings) 
            {
                corruptedEntry.DeleteEntry();
            }
        }


        /// <summary>
        /// configIndex is a list-box position and must lie within orderedEntryArray. The dialog is
        /// created once and reused, so each call overwrites the fields it shows.
        /// </summary>
        public void ShowMappingProperties(int configIndex)
        {
            ConfigEntry entry = (ConfigEntry)(manageMappingForm.orderedEntryArray[configIndex]);

            if (null == propertiesDialog)
                propertiesDialog = new MappingPropertiesDialog();

            propertiesDialog.MappingNameValue.Text = entry.Name;

            // For a linked sheet an enabled entry reads Publishable; for other types it reads
            // Active.
            if (entry.Type == ConfigEntry.LINKED_SHEET)
            { 
                propertiesDialog.MappingStatusValue.Text = entry.Disabled ? "Disabled" : "Publishable";
            }
            else
            {
                propertiesDialog.MappingStatusValue.Text = entry.Disabled ? "Disabled" : "Active";
            }
                        
            if (entry.Disabled)
            { 
                propertiesDialog.mappingPermissionValue.Text ="N/A";
            }
            else
            { 
                propertiesDialog.mappingPermissionValue.Text = entry.ReadOnly ? "Read-Only" : "Read-Write";
            }

            if (null == entry.Remarks)
                propertiesDialog.mappingRemarksValue.Text = "N/A";
            else
                propertiesDialog.mappingRemarksValue.Text = entry.Remarks;

            if (entry.Type == ConfigEntry.OPENED_WORKBOOK)
            {
                 propertiesDialog.ExcelSpreadSheetValue.Text = entry.BookName;
                 propertiesDialog.ExcelRangeValue.Text = "Entire book";
                 propertiesDialog.EditGridRangeValue.Text = "Entire book";
            }

            else if (entry.Type == ConfigEntry.SYNCED_REGION)
            {
                propertiesDialog.ExcelSpreadSheetValue.Text = entry.isWorksheetNotFound()? "N/A": entry.BookName + "/" + entry.SheetName;
                // The range reads as the column text and row of the top-left cell, a colon, then
                // the same for the bottom-right cell.
                propertiesDialog.ExcelRangeValue.Text = ExcelUtils.ConvertColumnNoToAB((int) entry.TopLeft_Col) + entry.TopLeft_Row.Value + ":" + ExcelUtils.ConvertColumnNoToAB((int) entry.BottomRight_Col) + entry.BottomRight_Row.Value;
                //EditGrid match Excel set
                propertiesDialog.EditGridRangeValue.Text = propertiesDialog.ExcelRangeValue.Text;
            
            }
            else
            {
                propertiesDialog.ExcelSpreadSheetValue.Text = entry.isWorksheetNotFound() ? "N/A" : entry.BookName + "/" + entry.SheetName;
                propertiesDialog.ExcelRangeValue.Text = "Entire sheet";
                propertiesDialog.EditGridRangeValue.Text = "Entire sheet";
            }
           //Get spreadsheet information
            
            try
            {
                Spreadsheet spreadsheetEntry = EditGridExcelAddin.Session.GetSpreadsheetByBookId(entry.BookId);

                if (entry.Type == ConfigEntry.OPENED_WORKBOOK)
                {
                    propertiesDialog.EditGridSheetValue.Text = spreadsheetEntry.SpreadsheetName;
                }
                else
                {
                    // If no online sheet matches SheetId, EditGridSheetValue shows N/A.
                    propertiesDialog.EditGridSheetValue.Text = "N/A";
                    // The first online sheet whose SheetId matches supplies the spreadsheet
                    // name/sheet name text, and the loop stops there.
                    List<Sheet> sheetList = EditGridExcelAddin.Session.GetUserWorksheets(spreadsheetEntry);
                    foreach (Sheet sheet in sheetList)
                    {
                        if (sheet.SheetId == entry.SheetId)
                        {
                            propertiesDialog.EditGridSheetValue.Text = (spreadsheetEntry.SpreadsheetName) + "/" + sheet.SheetName;
                            break;
                        }
                    }
                }

                propertiesDialog.EditGridOwnerValue.Text = (spreadsheetEntry.OwnerOrganisation + "/" + spreadsheetEntry.OwnerWorkspace);

            }
            catch (RenleTecServiceException)
            {
                propertiesDialog.MappingStatusValue.Text = "Disabled";
                propertiesDialog.EditGridSheetValue.Text = "N/A";
                propertiesDialog.EditGridOwnerValue.Text = "N/A";
            }

            propertiesDialog.ShowDialog();

        }

    }
}

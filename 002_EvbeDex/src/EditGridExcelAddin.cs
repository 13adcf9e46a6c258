/*
 * Hosts the Excel COM add-in. The constructor wraps the Excel application in a static service and
 * writes a per-user log4net configuration. Init then builds the static Session, the ConfigTable
 * and the menu, and connects the session. On the first OnConnected notification, Excel workbook
 * and sheet events are joined and every open workbook goes through connectWorkbook, which turns
 * each row of its Config worksheet into a ConfigEntry, stores it in the shared ConfigTable and
 * passes enabled non-book mappings to a MappingInitializer. Closing a workbook unsubscribes and
 * removes its entries, activation events refresh the menu, and Dispose releases Excel, notifies
 * listeners, hides the menu and disconnects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

// office components
using Excel = Microsoft.Office.Interop.Excel;

// editgrid excel addin component
using EvbeDex.Entity;
using EvbeDex.RenleTec;
using RenleTec.API.Client;
using EvbeDex.Interface;
using static EvbeDex.RenleTec.Command;
using System.Diagnostics;

namespace EvbeDex
{
    /**
     * 
     * EditGridExcelAddin is the Implementation of COM Addin for Microsoft Excel
     * 
     */
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public partial class EditGridExcelAddin
    {
        /// <summary>
        /// Static multicast delegate. Dispose invokes it, if any handler is attached, before hiding
        /// the menu and disconnecting the session; because it is static, subscriptions are not tied
        /// to one add-in instance.
        /// </summary>
        public delegate void onDisposeHandler();
        public static onDisposeHandler OnDispose;

        public const int MAX_CONNECTION_LIMIT = 1000;

        public const int MAX_LINK_REGION_CELLS = 1000;

        /// <summary>
        /// Name of the worksheet that holds one mapping per row. connectWorkbook returns without
        /// connecting a workbook that lacks it, and entries use it for their config reference row.
        /// </summary>
        public const string CONFIG_SHEET_NAME = "Config";

        /*
         *  log4net logger
         */
        private static readonly ILog logger = LogManager.GetLogger(typeof(EditGridExcelAddin));

        /*
         * global variable to manage the reference between Range in Excel and editgrid mapping
         * 
         * Init by
             * - EditGridExcelAddin
         */
        public static ConfigTable ConfigTable;


        /*
         * editgridSession is global instance manage all session between the excel and editgrid
         * 
         * Init by 
         *      - EditGridExcelAddin
         */
        public static EditGridSession Session;

        /*
         * service wrapping the Excel Application
         */
        public static ExcelService excelService;

        /*
         * the menu to control Addin
         */
        private EditGridMenu editgridMenu;

        /*
         * Excel Application
         */
        private Excel.Application excel;


        /// <summary>
        /// Reads the whole source file as text, replaces every occurrence of fromtext with totext,
        /// and writes the result to toFileName, creating or overwriting it. The constructor uses
        /// distinct names, so the installed template is left as it is and only the copy changes.
        /// </summary>
        private void replaceFileText(string fromFileName, string toFileName, string fromtext, string totext)
        {
            FileStream fs = File.Open(fromFileName, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs); 
            String Content = sr.ReadToEnd();
           
            // Closing the reader releases the read handle before the target is opened for writing,
            // so the write would not be blocked even if both names pointed at the same file.
            sr.Close();

            StreamWriter file = File.CreateText(toFileName);
            file.Write(Content.Replace(fromtext, totext));
            file.Close();
        }

        /*
         * Constructor
         */
        public EditGridExcelAddin(Excel.Application excel)
        {
            // Kept for the event wiring in OnEditGridConnected and for the menu built in Init.
            this.excel = excel;

            // Static, so every member that reads excelService, including Dispose, uses the service
            // made by the latest constructed instance.
            excelService = new ExcelService(excel);

            // Opened read-only under the local machine hive. It is null when the key does not
            // exist, and then the hard-coded install folder below is used.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EditGridExcelPlus");
            
            string log4netpath = @"C:\Program Files\EditGrid Excel Plus";
            if (regKey != null)
            {
                // GetValue returns the supplied default when the key exists but has no InstallDir
                // value, so both missing cases end with the same folder.
                log4netpath = (string)regKey.GetValue("InstallDir", @"C:\Program Files\EditGrid Excel Plus");
            }

            // The template config is expected directly inside the install folder.
            log4netpath = log4netpath + @"\log4net.config";
            try
            {
                // The per-user data folder must exist before the generated config, the log file
                // and the stamp file in Init can be written into it.
                if (!Directory.Exists(Application.LocalUserAppDataPath))
                {
                    Directory.CreateDirectory(Application.LocalUserAppDataPath);
                }

                // Produces a per-user config copy by replacing the template's {LogFilePath}
                // placeholder with the excelplus.log path in the user's data folder, so each user
                // logs to their own file.
                replaceFileText(
                    log4netpath,
                    Application.LocalUserAppDataPath + @"\excelplus.log4net.conf",
                    "{LogFilePath}",
                    Application.LocalUserAppDataPath + @"\excelplus.log");

                log4netpath = Application.LocalUserAppDataPath + @"\excelplus.log4net.conf";
                FileInfo fileInfo = new FileInfo(log4netpath);
                // log4net is configured from the generated copy, not from the template. The static
                // logger produces output only after this call succeeds.
                log4net.Config.XmlConfigurator.Configure(fileInfo);

                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            catch (Exception e1)
            {
                // Any failure in the block, such as a missing template or an unwritable folder, is
                // shown with its stack trace and construction still completes. excelService is
                // set, but logging stays unconfigured.
                MessageBox.Show(e1.Message + "\n" + e1.StackTrace.ToString());
            }
        }

        /*
         * Initialize the EditGrid Excel Addin
         */
        public void Init()
        {

            //logger initialize
            logger.Info("Initialize EditGrid Excel Plus");
            
            //initialize editgridsession
            URLInfo editgridURLInfo = new URLInfo(Properties.Settings.Default.EditGridURL,
                Properties.Settings.Default.EditGridURLLogin,
                Properties.Settings.Default.EditGridURLPassword);

            // The secure URL uses the same login and password settings as the plain server URL.
            URLInfo editgridSslURLInfo = new URLInfo(Properties.Settings.Default.EditGridSslURL,
                Properties.Settings.Default.EditGridURLLogin,
                Properties.Settings.Default.EditGridURLPassword);

            // The event endpoint has its own URL and credentials in the settings.
            URLInfo eventURLInfo = new URLInfo(Properties.Settings.Default.EventdURL,
                Properties.Settings.Default.EventdURLLogin,
                Properties.Settings.Default.EventdURLPassword);

            URLInfo versionCheckingInfo = new URLInfo(Properties.Settings.Default.VersionCheckingURL,
                Properties.Settings.Default.VersionCheckingLogin,
                Properties.Settings.Default.VersionCheckingPassword);

            // Assigns the static Session that connectWorkbook, the entries and the close handler
            // all use. Calling Init again replaces it.
            Session = new EditGridSession(editgridURLInfo, eventURLInfo, editgridSslURLInfo, versionCheckingInfo);

            // The handler is attached before Connect is called, so the connected notification can
            // reach OnEditGridConnected. That method joins the workbook events and connects the
            // open workbooks.
            Session.OnConnected += new EditGridSession.ConnectedHandler(this.OnEditGridConnected);

            // Starts empty. connectWorkbook adds entries to it, and wb_WorkbookBeforeClose removes
            // them per workbook.
            ConfigTable = new ConfigTable();

            //initialize Menu
            editgridMenu = new EditGridMenu(Session, this.excel);

            //connect to editGrid Server
            try
            {
                // A failure here is caught below, and this method makes no further attempt.
                // Workbooks are connected only once the session raises OnConnected.
                Session.Connect();
            }
            catch (Exception e)
            {
                logger.Debug(e.StackTrace);

                // The Internet Explorer hint is added only when the proxy setting says those
                // connection settings are in use.
                MessageBox.Show("Failed to connect to EditGrid Server.\n\nError: " + e.Message
                    + (Properties.Settings.Default.ProxyUseIESettings? "\n\nPlease check whether you have correctly configured Internet Explorer's Connection Settings." : ""));
            }

            // Rewritten on every Init, even after a failed connection. Its last write time is what
            // GetLastOpenTimeUtc reports.
            StreamWriter file = File.CreateText(Application.LocalUserAppDataPath + @"\excelplus.STAMP");
            file.Write("DO NOT DELETE");
            file.Close();

        }

        /*
         * Get the filename of the help topic
         * 
         * if help content file not found, then the Web Service URL of the documentation would be returned instead
         */
        public static string GetHelpContentFile()
        {
            // When the key or the InstallDir value is missing, installDirPath is null. The
            // concatenation then yields the root-relative path "\HELP\documentation.html", and
            // that path is what File.Exists checks.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EditGridExcelPlus");
            string installDirPath = regKey != null ? (string)regKey.GetValue("InstallDir", null) : null;
            if (regKey != null)
                regKey.Close();

            string result = installDirPath + @"\HELP\documentation.html";

            if (File.Exists(result))
            {
                return result;
            }

            // Falls back to the documentation URL from the settings whenever no local help file is
            // found.
            return Properties.Settings.Default.documentationURL;
        }

        /// <summary>
        /// Reports the time of the last Init through the stamp file. If the stamp is missing,
        /// File.GetLastWriteTimeUtc returns a fixed earliest-time value instead of throwing.
        /// </summary>
        public static DateTime GetLastOpenTimeUtc()
        {
            return File.GetLastWriteTimeUtc(Application.LocalUserAppDataPath + @"\excelplus.STAMP");
        }

        public static DateTime GetLastInstallTimeUtc()
        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EditGridExcelPlus");
            string installDirPath = regKey != null ? (string)regKey.GetValue("InstallDir", null) : null;

            // Reads the write time of the STAMP file in the install folder, which is located the
            // same way as in GetHelpContentFile.
            return File.GetLastWriteTimeUtc(installDirPath + @"\STAMP");
        }


        /*
         * Dispose the Excel Application if needed
         * Notify dispose listeners
         * Remove GUI control
         * Disconnect the EditGrid session
         */
        public void Dispose()
        {
            // Excel is released first, and only when the service has flagged it as needing
            // disposal. Listeners, the menu and the session are handled after it.
            if (excelService.needDisposeExcelApplication)
            {
                excelService.DisposeExcelApplication();
            }

            if (OnDispose != null)
            {
                // Invokes every attached handler in subscription order.
                OnDispose();
            }

            // remove menu GUI
            editgridMenu.Hide();

            //remove editgridSession
            Session.Disconnect();

        }

        /*
         * even the workbook resign or it gets the focus back, the document action pane + tab would be re-display as long 
         * as this function gets called
         */
        public void updateCurrentWorkbook(Excel.Workbook workbook)
        {
            //display menu
            editgridMenu.UpdateMenu(workbook);
        }



        /*
         * set all variable related to workbook, editgrid sgrid accordingly
         */
        private void connectWorkbook(Excel.Workbook workbook)
        {
            // old version (1.13 and before). don't have config worksheet
            //
            Excel.Worksheet configWs = excelService.GetWorksheetBySheetname(workbook, CONFIG_SHEET_NAME);

            // A workbook without the Config sheet gets no entries, no summary message and no menu
            // update from this method.
            if (configWs == null)
            { //config worksheet not found
                // excel addin will not be connected!!!
                return;
            }

            // Names are collected here so that a single message box can report every disabled or
            // read-only mapping in the workbook.
            string errMsg_disabledMapping = "";
            string errMsg_readOnlyMapping = "";

            int disabledMapping = 0;
            int readOnlyMapping = 0;
            
            // Collects only the enabled non-book entries. They are initialized together after the
            // whole sheet has been scanned.
            List<ConfigEntry> initMappingEntries = new List<ConfigEntry>();

            // Config rows are 1-based, as Excel cell indexes are.
            int r = 1;   // start at the first cell

            // The bound is the sheet's full row count. In practice the scan ends at the break
            // below on the first row whose Name cell is empty.
            while (r < configWs.Rows.Count+1)
            {
                try{
                //if last row
                if (((String)excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.Name, (int)TableRangeRow.Content)).Equals(""))
                {
                    // An empty Name marks the end of the table, so any rows below the first blank
                    // name are never read.
                    break;
                }

                //create the region depending on type
                ConfigEntry entry = null;

                Excel.Worksheet ws = null;

                // The Type cell comes back as a double and is converted to an int that selects the
                // case. A value that matches no case leaves entry null, and the row is passed over
                // with only r advanced.
                int type = Convert.ToInt32(((Excel.Range)configWs.Cells[r, (int)ConfigWorksheetMappingColumn.Type]).Value2);

                switch (type)
                {
                    case (int)MappingType.Book:
                        {
                            // Book mappings cover the whole workbook. They get a name, book
                            // references and a before-save hook, and the code below never adds
                            // them to initMappingEntries.
                            SubscribedWorkbookEntry subwbEntry = new SubscribedWorkbookEntry(Session);

                            subwbEntry.Name = Convert.ToString(excelService.GetCellProperty(
                                configWs,
                                r,
                                (int)ConfigWorksheetMappingColumn.Name,
                                (int)TableRangeRow.Content
                                ));
                            subwbEntry.Workbook = workbook;
                            subwbEntry.BookName = workbook.Name;

                            // Records this row as the entry's place in the Config sheet.
                            subwbEntry.SetConfigReference(((Excel.Worksheet)workbook.Worksheets[CONFIG_SHEET_NAME]), r);

                            subwbEntry.BookId = Convert.ToDouble(excelService.GetCellProperty(
                                    configWs,
                                    r,
                                    (int)ConfigWorksheetMappingColumn.EditGridBookId,
                                    (int)TableRangeRow.Content));
                            subwbEntry.AttachBeforeSaveEvent();
                            
                            //push into array
                            entry = subwbEntry;
                            break;
                        }
                    case (int)MappingType.SyncedRegion:
                        {
                            // A synced region reads its bounds from four config columns. Each
                            // CellInfo pairs the numeric value in the Content row with that
                            // column's Reference row.
                            entry = new SyncedRegionEntry(Session);

                            //extract the range from excelWS description cell 
                            entry.readExcelSheetInfo(
                                (String)((Excel.Range)configWs.Cells[r, (int)ConfigWorksheetMappingColumn.Description]).Text
                                );


                            // get sheet information
                            ws = excelService.GetWorksheetBySheetname(workbook, entry.SheetName);
                            entry.TopLeft_Row = new CellInfo(
                                Convert.ToInt32(Convert.ToDouble(excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.RegionTopRow, (int)TableRangeRow.Content))),
                                excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.RegionTopRow, (int)TableRangeRow.Reference));
                            entry.TopLeft_Col = new CellInfo(
                                Convert.ToInt32(Convert.ToDouble(excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.RegionTopCol, (int)TableRangeRow.Content))),
                                excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.RegionTopCol, (int)TableRangeRow.Reference));
                            entry.BottomRight_Row = new CellInfo(
                                Convert.ToInt32(Convert.ToDouble(excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.RegionBottomRow, (int)TableRangeRow.Content))),
                                excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.RegionBottomRow, (int)TableRangeRow.Reference));
                            entry.BottomRight_Col = new CellInfo(
                                Convert.ToInt32(Convert.ToDouble(excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.RegionBottomCol, (int)TableRangeRow.Content))),
                                excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.RegionBottomCol, (int)TableRangeRow.Reference));
                            // The mapped cell is anchored at the region's top-left corner. A
                            // region B3:D10 gives MappedCell_Row 3 and MappedCell_Col 2.
                            entry.MappedCell_Col = entry.TopLeft_Col.Value;
                            entry.MappedCell_Row = entry.TopLeft_Row.Value;
                            entry.SetWorkSheet(ws); //checking.

                            //push into array
                            entry.Name = Convert.ToString(excelService.GetCellProperty(
                                configWs,
                                r,
                                (int)ConfigWorksheetMappingColumn.Name,
                                (int)TableRangeRow.Content));
                            entry.Workbook = workbook;
                            entry.SetConfigReference(excelService.GetWorksheetBySheetname(workbook, CONFIG_SHEET_NAME), r);

                            entry.BookId = Convert.ToDouble(excelService.GetCellProperty(
                                    configWs,
                                    r,
                                    (int)ConfigWorksheetMappingColumn.EditGridBookId,
                                    (int)TableRangeRow.Content));

                            entry.SheetId = Convert.ToDouble(excelService.GetCellProperty(
                                    configWs,
                                    r,
                                    (int)ConfigWorksheetMappingColumn.EditGridSheetId,
                                    (int)TableRangeRow.Content));

                            // Sets the status once now and subscribes it to every later login and
                            // logout, so the entry re-evaluates itself when the user changes.
                            entry.UpdateMappingStatus();
                            Session.OnUserLogin += new EditGridSession.LoginHandler(entry.UpdateMappingStatus);
                            Session.OnUserLogout += new EditGridSession.LogoutHandler(entry.UpdateMappingStatus);

                            //push into array
                            break;
                        }
                    case (int)MappingType.SubscribedSheet:
                        {
                            // SubscribedSheet and LinkedSheet create their own entry type, then
                            // jump to the SyncedSheet case. That case builds a SyncedSheetEntry
                            // only when entry is still null, so all three share the whole-sheet
                            // setup.
                            entry = new SubscribedSheetEntry(Session);
                            goto case (int)MappingType.SyncedSheet;
                        }
                    case (int)MappingType.LinkedSheet:
                        {
                            entry = new LinkedSheetEntry(Session);
                            goto case (int)MappingType.SyncedSheet;
                        }
                    case (int)MappingType.SyncedSheet:
                        {
                            if (entry == null)
                            {
                                entry = new SyncedSheetEntry(Session);
                            }

                            //extract the range from excelWS description cell 
                            entry.readExcelSheetInfo(
                                (String)((Excel.Range)configWs.Cells[r, (int)ConfigWorksheetMappingColumn.Description]).Text
                                );

                            // get sheet information
                            ws = excelService.GetWorksheetBySheetname(workbook, entry.SheetName);
                            // For whole-sheet mappings only the Reference part comes from the
                            // config row. The numeric bounds run from 1,1 to the worksheet's own
                            // row and column counts.
                            entry.TopLeft_Row = new CellInfo(1, excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.RegionTopRow, (int)TableRangeRow.Reference));
                            entry.TopLeft_Col = new CellInfo(1, excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.RegionTopCol, (int)TableRangeRow.Reference));
                            // ws is null when the sheet named in the description does not exist.
                            // Then ws.Cells throws, and the catch below logs the error and moves
                            // on to the next row.
                            entry.BottomRight_Row = new CellInfo(ws.Cells.Rows.Count, excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.RegionBottomRow, (int)TableRangeRow.Reference));
                            entry.BottomRight_Col = new CellInfo(ws.Cells.Columns.Count, excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.RegionBottomCol, (int)TableRangeRow.Reference));
                            // Whole-sheet mappings anchor at A1, which is row 1 and column 1.
                            entry.MappedCell_Row = 1;
                            entry.MappedCell_Col = 1;
                            entry.SetWorkSheet(ws); //checking

                            //push into array
                            entry.Name = Convert.ToString(excelService.GetCellProperty(
                                configWs,
                                r,
                                (int)ConfigWorksheetMappingColumn.Name,
                                (int)TableRangeRow.Content));
                            entry.Workbook = workbook;
                            entry.SetConfigReference(excelService.GetWorksheetBySheetname(workbook, CONFIG_SHEET_NAME), r);

                            entry.BookId = Convert.ToDouble(excelService.GetCellProperty(
                                    configWs,
                                    r,
                                    (int)ConfigWorksheetMappingColumn.EditGridBookId,
                                    (int)TableRangeRow.Content));

                            entry.SheetId = Convert.ToDouble(excelService.GetCellProperty(
                                    configWs,
                                    r,
                                    (int)ConfigWorksheetMappingColumn.EditGridSheetId,
                                    (int)TableRangeRow.Content));

                            entry.UpdateMappingStatus();
                            Session.OnUserLogin +=new EditGridSession.LoginHandler(entry.UpdateMappingStatus);
                            Session.OnUserLogout += new EditGridSession.LogoutHandler(entry.UpdateMappingStatus);


                            //push into array
                            break;
                        }
                }

                //set other properties

                if (entry != null)
                {
                    // Flags are stored as numbers, and only an exact 1 counts as true. A value of
                    // 0 or 2 leaves the flag false.
                    double anyDisabled = Convert.ToDouble(excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.Disabled, (int)TableRangeRow.Content));
                    entry.Disabled = anyDisabled == 1;

                    double anyDeleted = Convert.ToDouble(excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.Deleted, (int)TableRangeRow.Content));
                    entry.Deleted = anyDeleted == 1;

                    double anyVisible = Convert.ToDouble(excelService.GetCellProperty(configWs, r, (int)ConfigWorksheetMappingColumn.Visible, (int)TableRangeRow.Content));
                    entry.Visible = anyVisible == 1;

                    // A deleted entry is removed from the sheet and is neither counted,
                    // initialized nor added to ConfigTable.
                    if (entry.Deleted)
                    {
                        // Deleting a row shifts the rows below it up, so r is stepped back to read
                        // the row that moved into position r.
                        excelService.DeleteRows(configWs, r, r, Excel.XlDeleteShiftDirection.xlShiftUp);
                        r--;
                    }
                    else
                    {
                        // Book entries still go into ConfigTable below, but they are never sent to
                        // the MappingInitializer, and neither are disabled entries.
                        if (!entry.Disabled && entry.Type != (int)MappingType.Book)
                        {
                            initMappingEntries.Add(entry);
                        }

                        // Disabled is checked first, so an entry that is both disabled and
                        // read-only is counted only as disabled.
                        if (entry.Disabled)
                        {
                            disabledMapping++;
                            errMsg_disabledMapping += "- " + entry.Name + "\n";
                        }
                        else if (entry.ReadOnly)
                        {
                            readOnlyMapping++;
                            errMsg_readOnlyMapping += "- " + entry.Name + "\n";
                        }

                        //push to mapping array
                        ConfigTable.addEntry(entry);

                    }
                }

                // Advances r for both kept rows and deleted ones. For a deleted row, the earlier
                // r-- cancels this step.
                r++;
                }
                catch (Exception e)
                {
                    // Skips past a row that failed anywhere in its handling, so the same row is
                    // not read again. The failure is only logged at Info level.
                    r++;
                    EditGridExcelAddin.logger.Info(e.Message);
                    EditGridExcelAddin.logger.Info(e.StackTrace);
                }
            }


            // One box covers the whole workbook. For example, 2 disabled and 1 read-only mapping
            // show both counts, each followed by its list of names.
            if (disabledMapping > 0 || readOnlyMapping>0)
            {
                string message = "";
                if (disabledMapping > 0)
                {
                    message += "There are " + disabledMapping + " Disabled mappings. They are either disabled by user or mapping to an unavailable spreadsheet. \n" + errMsg_disabledMapping;
                }

                if (readOnlyMapping > 0)
                {
                    message += "\nThere are " + readOnlyMapping + " Read-Only mappings. \n" + errMsg_readOnlyMapping;
                }

                MessageBox.Show(
                        message
                    );
            }


            //initialize and sync mapping
            if (initMappingEntries.Count > 0)
            {
                // Started only when at least one enabled non-book mapping was found. The
                // initializer receives the whole batch together with its workbook.
                MappingInitializer mappingInitializer = new MappingInitializer(initMappingEntries, workbook);
                mappingInitializer.StartInitializeMappings();
            }

            //make sure menu would be visible
            editgridMenu.UpdateMenu(workbook);
        }

        /// <summary>
        /// Set once and never reset, so the Excel event handlers are attached at most once for each
        /// add-in instance.
        /// </summary>
        private bool excelEventsJoined = false;

        /// <summary>
        /// On the first connection, joins Excel's workbook and sheet events and connects the
        /// workbooks already open; a reconnection leaves them joined.
        /// </summary>
        private void OnEditGridConnected()
        {
            if (excelEventsJoined)
                return;
            excelEventsJoined = true;

            excel.WorkbookOpen += wb_WorkbookOpen;
            excel.WorkbookBeforeClose += wb_WorkbookBeforeClose;
            excel.WorkbookActivate += wb_WorkbookActivate;
            excel.SheetActivate += ws_WorksheetActivate;

            // Covers the workbooks already open at the first connection. Workbooks opened later
            // reach connectWorkbook through wb_WorkbookOpen.
            foreach (Excel.Workbook workbook in excel.Workbooks)
            {
                connectWorkbook(workbook);
            }
        }

        /// <summary>
        /// Connects workbooks opened after the first connection, using the same scan of the Config
        /// sheet.
        /// </summary>
        private void wb_WorkbookOpen(Excel.Workbook Workbook)
        {
            // called when the workbook loads

            //initialize workbook
            this.connectWorkbook(Workbook);
        }

        /// <summary>
        /// Releases each entry of the closing workbook before it leaves ConfigTable. Cancel is
        /// never set, so the close always goes ahead.
        /// </summary>
        private void wb_WorkbookBeforeClose(Excel.Workbook workbook, ref bool Cancel)
        {
            logger.Info("Closing workbook :: " + workbook.Name);

            //if this is the active window, then kill current eg book
            List<ConfigEntry> entryList = ConfigTable.getBookEntryList(workbook);
            // Null when the table has no entries for this workbook, for example when it had no
            // Config sheet.
            if (entryList != null)
            {
                foreach (ConfigEntry entry in entryList)
                {
                    // Delegates compare equal by target and method, so a new JsonHandler built
                    // around entry.OnEventdDisconnect matches an earlier handler built the same
                    // way.
                    Session.UnsubscribeFromBookrevUpdate(
                            entry.BookRevId,
                            new JsonHandler(entry.OnEventdDisconnect)
                            );

                    //Not allow to re-start datachangechecker to cause data synchonization issue. the other option to kill the wb will not allow
                    if (entry.checkExcelChange)
                    {
                        entry.DestroyChangeChecker();
                    }
                }

                // Entries are removed only after the loop, so every one of them is still
                // registered while it is being unsubscribed.
                ConfigTable.RemoveBookEntries(workbook);
            }

            //clear UI display
            updateCurrentWorkbook(null);
        }

        private void wb_WorkbookActivate(Excel.Workbook Workbook)
        {
            // Re-displays the menu for the workbook that has just gained focus.
            this.updateCurrentWorkbook(Workbook);
        }


        /**
         * even the sheet resign or it gets the focus back,
         * the document action pane + tab would be re-display as long (base on its type)
         * */
        private void ws_WorksheetActivate(Object target)
        {
            // The target sheet is not used. The menu is refreshed for the workbook it already
            // tracks as current.
            this.editgridMenu.UpdateMenu(editgridMenu.getCurrentWorkbook());
        }
    }
}

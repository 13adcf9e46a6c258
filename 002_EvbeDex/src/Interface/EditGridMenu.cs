/*
 * Builds the add-in's popup on Excel's worksheet menu bar and its own toolbar, and keeps their
 * items in step with connection, login and the active workbook. Each item is an
 * EditGridToolbarButton that pairs a menu button with an optional toolbar button, so setting one
 * property updates both. Controls are found again by tag, so a repeat load reuses them instead of
 * adding copies. Session events drive the connected and login handlers. UpdateMenu enables the
 * items that need a workbook and remembers the workbook that Save acts on. Click handlers open
 * dialogs or run controllers built on each click.
 */
using Microsoft.Office.Core;
using System;
using System.Drawing.Imaging;
using Excel = Microsoft.Office.Interop.Excel;
using EvbeDex.RenleTec;
using log4net;
using EvbeDex;
using System.Collections.Generic;
using RenleTec.API.Client;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Text;
using EvbeDex.Utils;
using EvbeDex.Controller;
using EvbeDex.Entity;
using Microsoft.Office.Interop.Excel;

namespace EvbeDex.Interface
{
    public class EditGridMenu
    {
        public Excel.Application excel;
        public delegate void OnLoginStatusChangeDelegate();
        /// <summary>
        /// Called after every login and logout, once the menu has been updated; when null, no one
        /// is notified.
        /// </summary>
        public OnLoginStatusChangeDelegate onLoginStatusChange = null;

        private MenuIconsContainer iconsContainer = new MenuIconsContainer();

        /// <summary>
        /// Each property caches the last value set and pushes it to whichever controls exist.
        /// Getters return that cache, not the controls' state, so for controls reused from an
        /// earlier load they report defaults until something is set.
        /// </summary>
        private class EditGridToolbarButton
        {
            public CommandBarButton menuButton, toolbarButton;

            /// <summary>
            /// isStatus marks a status item: its toolbar button ignores Enabled, and its menu
            /// button gets no icon.
            /// </summary>
            public EditGridToolbarButton(bool isStatus, CommandBarButton menuButton, CommandBarButton toolbarButton)
            {
                this.menuButton = menuButton;
                this.toolbarButton = toolbarButton;
                this.isStatus = isStatus;
            }

            private Boolean enable = true;
            private Boolean visible = true;
            private Boolean isStatus = false;
            private Boolean beginGroup = false;
            private string caption = "";
            private System.Drawing.Image icon = null;

            public Boolean Enabled
            {
                get
                {
                    return enable;
                }
                set
                {
                    enable = value;
                    if (menuButton != null)
                        menuButton.Enabled = value;
                    if (toolbarButton != null && !isStatus)
                        toolbarButton.Enabled = value;
                }
            }
            public Boolean Visible
            {
                get
                {
                    return visible;
                }
                set
                {
                    visible = value;
                    if (menuButton != null)
                        menuButton.Visible = value;
                    if (toolbarButton != null)
                        toolbarButton.Visible = value;

                }
            }
            public Boolean BeginGroup
            {
                get
                {
                    return beginGroup;
                }
                set
                {
                    beginGroup = value;
                    if (menuButton != null)
                        menuButton.BeginGroup = value;
                    if (toolbarButton != null)
                        toolbarButton.BeginGroup = value;

                }
            }
            /// <summary>
            /// The menu shows the caption as text; the toolbar button shows only an icon, so the
            /// caption becomes its tooltip.
            /// </summary>
            public string Caption
            {
                get
                {
                    return caption;
                }
                set
                {
                    caption = value;
                    if (menuButton != null)
                       menuButton.Caption = value;
                    if (toolbarButton != null)
                        toolbarButton.TooltipText = value;

                }
            }
            /// <summary>
            /// Menu buttons get icon and caption, toolbar buttons icon only, and each picture gets
            /// a mask built by applyIconMask.
            /// </summary>
            public System.Drawing.Image IconPicture
            {
                get
                {
                    return icon;
                }
                set
                {
                    icon = value;
                    if (menuButton != null && !isStatus)
                    {
                        menuButton.Picture = MenuIconImageConverter.Convert(value);
                        applyIconMask(menuButton, value);
                        menuButton.Style = MsoButtonStyle.msoButtonIconAndCaption;
                    }
                    if (toolbarButton != null)
                    {
                        toolbarButton.Picture = MenuIconImageConverter.Convert(value);
                        applyIconMask(toolbarButton, value);
                        toolbarButton.Style = MsoButtonStyle.msoButtonIcon;
                    }

                }
            }
            /// <summary>
            /// The same handler goes on both controls, so either button runs one action; adding it
            /// twice would fire it twice per click.
            /// </summary>
            public void setOnClickEventHandler(_CommandBarButtonEvents_ClickEventHandler handler)
            {
                if (menuButton != null)
                    menuButton.Click += handler;
                if (toolbarButton != null)
                    toolbarButton.Click += handler;
            }

            /// <summary>
            /// Reads a fixed 16 by 16 area, so a smaller image makes GetPixel throw. GetPixel
            /// returns colours built from ARGB values whose Name is that value in hex, so a fully
            /// clear 0x00000000 pixel has Name "0" and turns white, while opaque red 0xFFFF0000
            /// (Name "ffff0000") turns black. The two-colour copy becomes the button's Mask.
            /// </summary>
            private void applyIconMask(CommandBarButton button, System.Drawing.Image iconImage)
            {
                Bitmap newBitmap = (Bitmap)iconImage.Clone();
                for (int x = 0; x < 16; x++)
                {
                    for (int y = 0; y < 16; y++)
                    {
                        if (newBitmap.GetPixel(x, y) != Color.Transparent && newBitmap.GetPixel(x, y).Name != "0")
                        {
                            newBitmap.SetPixel(x, y, Color.Black);
                        }
                        else
                        {
                            newBitmap.SetPixel(x, y, Color.White);
                        }
                    }
                }
                button.Mask = MenuIconImageConverter.Convert(newBitmap);
                // Only the clone is disposed, so the caller's image stays usable for the second
                // button.
                newBitmap.Dispose();
            }
        }

        /// <summary>
        /// Set once in the constructor; CreateButton returns null if a control fails before the
        /// wrapper is built.
        /// </summary>
        private EditGridToolbarButton connectedMenuItem,
                                        disconnectedMenuItem,
                                        loginStatusMenuItem,
                                        loginMenuItem,
                                        logoutMenuItem,
                                        saveWorkbookMenuItem,
                                        openWorkbookMenuItem,
                                        subscribeSheetMenuItem,
                                        publishMenuItem,
                                        syncRegionMenuItem,
                                        manageMappingMenuItem,
                                        aboutMenuItem,
                                        helpMenuItem;

        /// <summary>
        /// The popup on the main menu bar, found by its tag "EditGridMenu".
        /// </summary>
        private CommandBarControl EditGridToolBarMenu = null;
        /// <summary>
        /// The add-in's own command bar, found by its name.
        /// </summary>
        private CommandBar EditGridToolbar = null;
        private CommandBar MainMenuBar = null;

        /// <summary>
        /// Kept from the last use. Most are replaced on each click; syncRegionForm is reused while
        /// still shown, and RefreshManageMappingForm refreshes manageMappingController.
        /// </summary>
        private ManageMappingFormController manageMappingController;
        private PublishWorksheetDialog publishWorksheetDialog;
        private OpenEditGridFileDialog openDialog;
        private AboutEditGridExcelPlus aboutDialog;
        private HelpDialog helpDialog;
        private LoginForm loginForm;
        private SyncRegionForm syncRegionForm;

        private EditGridSession egSession;

        private static readonly ILog logger = LogManager.GetLogger(typeof(EditGridMenu));

        /// <summary>
        /// Builds the EditGrid popup on the main menu bar and the EditGrid toolbar, both found
        /// again by tag or name when the add-in loads a second time, and starts disconnected and
        /// logged out until the session reports otherwise.
        /// </summary>
        public EditGridMenu(EditGridSession egSession, Excel.Application excel)
        {
            this.egSession = egSession;
            this.excel = excel;

            MainMenuBar = excel.CommandBars["Worksheet Menu Bar"];
            // Looking the popup up by tag first keeps a second copy from being added on a repeat
            // load.
            EditGridToolBarMenu = MainMenuBar.FindControl(MsoControlType.msoControlPopup, Type.Missing, "EditGridMenu", Type.Missing, false);
            if (EditGridToolBarMenu == null)
            {
                // Temporary is false, so the popup outlives the Excel session, which is why the
                // lookup above is needed.
                EditGridToolBarMenu = MainMenuBar.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, false);
                EditGridToolBarMenu.Caption = "EditGrid";
                EditGridToolBarMenu.Tag = "EditGridMenu";
            }
            EditGridToolBarMenu.Visible = true;
            EditGridToolBarMenu.Enabled = true;

            // Excel throws for a command bar it doesn't have.
            try
            {
                EditGridToolbar = excel.CommandBars["EditGrid"];
            }
            catch (Exception)
            {
            }
            if (EditGridToolbar == null)
                EditGridToolbar = excel.CommandBars.Add("EditGrid", MsoBarPosition.msoBarTop, false, false);
            EditGridToolbar.Visible = true;
            EditGridToolbar.Enabled = true;

            // New controls are appended in this order. The arguments are the status flag, caption,
            // separator before, icon and whether it also goes on the toolbar: About and Help stay
            // menu-only, and the login status line has neither icon nor toolbar button.
            connectedMenuItem = CreateButton(true, "Connected", false, iconsContainer.Connected, true);
            disconnectedMenuItem = CreateButton(true, "Disconnected", false, iconsContainer.Disconnected, true);
            loginStatusMenuItem = CreateButton(true, "Please Login", false, null, false);
            loginMenuItem = CreateButton(false, "Login", true, iconsContainer.Login, true);
            logoutMenuItem = CreateButton(false, "Logout", false, iconsContainer.Logout, true);
            openWorkbookMenuItem = CreateButton(false, "Open Workbook", true, iconsContainer.OpenWorkbook, true);
            saveWorkbookMenuItem = CreateButton(false, "Save Workbook", false, iconsContainer.SaveWorkbook, true);
            subscribeSheetMenuItem = CreateButton(false, "Subscribe Sheet", true, iconsContainer.SubscribeSheet, true);
            publishMenuItem = CreateButton(false, "Publish", false, iconsContainer.Publish, true);
            syncRegionMenuItem = CreateButton(false, "Sync Region", false, iconsContainer.SyncRegion, true);
            manageMappingMenuItem = CreateButton(false, "Manage Mappings", false, iconsContainer.ManageMapping, true);
            aboutMenuItem = CreateButton(false, "About", true, iconsContainer.About, false);
            helpMenuItem = CreateButton(false, "Help", false, iconsContainer.Help, false);

            // Connected and Disconnected share a handler that acts only while disconnected.
            connectedMenuItem.setOnClickEventHandler(ConnectButton_Click);
            disconnectedMenuItem.setOnClickEventHandler(ConnectButton_Click);
            loginMenuItem.setOnClickEventHandler(LoginButton_Click);
            logoutMenuItem.setOnClickEventHandler(LogoutButton_Click);
            openWorkbookMenuItem.setOnClickEventHandler(OpenWorkbookButton_Click);
            saveWorkbookMenuItem.setOnClickEventHandler(SaveWorkbookButton_Click);
            subscribeSheetMenuItem.setOnClickEventHandler(SubscribeSheetButton_Click);
            publishMenuItem.setOnClickEventHandler(PublishButton_Click);
            syncRegionMenuItem.setOnClickEventHandler(SyncRegionButton_Click);
            manageMappingMenuItem.setOnClickEventHandler(ManageMappingButton_Click);
            aboutMenuItem.setOnClickEventHandler(AboutButton_Click);
            helpMenuItem.setOnClickEventHandler(HelpButton_Click);

            // From here on the session events keep the menu current; the two direct calls below
            // set the starting state.
            egSession.OnConnected += connectedHandler;
            egSession.OnDisconnected += disconnectedHandler;
            egSession.OnUserLogin += loggedInHandler;
            egSession.OnUserLogout += loggedOutHandler;

            // Order matters: loggedOutHandler enables Login, then disconnectedHandler disables it,
            // so the menu starts with Login visible but greyed, Logout hidden and Disconnected
            // shown.
            loggedOutHandler();
            disconnectedHandler();
        }

        /// <summary>
        /// Hides and disables the bars without deleting them; they remain, for the constructor to
        /// find and show again.
        /// </summary>
        public void Hide() {
            EditGridToolBarMenu.Visible = false;
            EditGridToolbar.Visible = false;
            EditGridToolBarMenu.Enabled = false;
            EditGridToolbar.Enabled = false;
        }

        /// <summary>
        /// Menu buttons are searched across the whole main menu bar by "EditGridMenubarButton:"
        /// plus the caption, and toolbar buttons by "EditGridToolbarButton:" plus the caption. A
        /// changed caption string therefore creates a new control and leaves the old one in place.
        /// Exceptions are logged and whatever wrapper exists by then, possibly null, is returned.
        /// </summary>
        private EditGridToolbarButton CreateButton(bool isStatus, String Caption, Boolean putSeparatorBeforeItem, System.Drawing.Image iconImage, Boolean appearOnToolbar)
        {
            EditGridToolbarButton newToolbarButton = null;
            CommandBarButton newMenuButton = null;
            CommandBarButton newButton = null;
            bool newcontrol = false;
            try
            {
                if (EditGridToolBarMenu != null)
                {
                    newMenuButton = (CommandBarButton)MainMenuBar.FindControl(MsoControlType.msoControlButton, Type.Missing, "EditGridMenubarButton:" + Caption, Type.Missing, true);

                    if (newMenuButton == null)
                    {
                        newMenuButton = (CommandBarButton)((CommandBarPopup)EditGridToolBarMenu).Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, false);
                        newcontrol = true;
                    }
                    
                    newMenuButton.Tag = "EditGridMenubarButton:" + Caption;
                }

                if (appearOnToolbar && EditGridToolbar != null)
                {
                    newButton = (CommandBarButton)EditGridToolbar.FindControl(MsoControlType.msoControlButton, Type.Missing, "EditGridToolbarButton:" + Caption, Type.Missing, true);

                    if (newButton == null)
                    {
                        newButton = (CommandBarButton)EditGridToolbar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, false);
                        newcontrol = true;
                    }

                    newButton.Tag = "EditGridToolbarButton:" + Caption;
                }

                
                
                newToolbarButton = new EditGridToolbarButton(isStatus, newMenuButton, newButton);

                // Looks are applied only when at least one control was just added. On a first load
                // of "Login" both tags are missing, so it gets a separator, the caption,
                // visibility and its icon; on the next load both tags match and this block is
                // skipped.
                if (newcontrol)
                {
                    if (putSeparatorBeforeItem)
                    {
                        newToolbarButton.BeginGroup = true;
                    }
                    newToolbarButton.Caption = Caption;
                    newToolbarButton.Visible = true;
                    if (iconImage != null)
                        newToolbarButton.IconPicture = iconImage;
                }
            }
            catch (Exception e)
            {
                logger.Error("Error creating button :: " + e.Message);
                logger.Error(e.StackTrace);
            }

            return newToolbarButton;
        }

        /// <summary>
        /// ActiveWorkbook is null when no workbook is open, and UpdateMenu then disables every item
        /// that needs a workbook.
        /// </summary>
        private void connectedHandler()
        {
            connectedMenuItem.Visible = true;
            disconnectedMenuItem.Visible = false;
            openWorkbookMenuItem.Enabled = true;
            loginMenuItem.Enabled = true;
            logoutMenuItem.Enabled = true;
            UpdateMenu(excel.ActiveWorkbook);
        }

        /// <summary>
        /// UpdateMenu(null) also clears the remembered workbook, so Save has nothing to act on
        /// until the next update.
        /// </summary>
        private void disconnectedHandler()
        {
            connectedMenuItem.Visible = false;
            disconnectedMenuItem.Visible = true;
            openWorkbookMenuItem.Enabled = false;
            loginMenuItem.Enabled = false;
            logoutMenuItem.Enabled = false;
            manageMappingMenuItem.Enabled = false;
            UpdateMenu(null);
        }

        /// <summary>
        /// CurrentUser must be set when OnUserLogin fires, since its Login becomes the status
        /// caption.
        /// </summary>
        private void loggedInHandler()
        {
            loginStatusMenuItem.Caption = "Logged in as " + egSession.CurrentUser.Login;
            loginStatusMenuItem.Visible = true;
            loginMenuItem.Visible = false;
            logoutMenuItem.Enabled = true;
            logoutMenuItem.Visible = true;

            if (onLoginStatusChange != null)
            {
                onLoginStatusChange();
            }
        }

        /// <summary>
        /// The reverse of loggedInHandler: the status line and Logout are hidden, and Login is
        /// shown and enabled. Listeners are told afterwards in both handlers.
        /// </summary>
        private void loggedOutHandler()
        {
            loginStatusMenuItem.Caption = "Please Login";
            loginStatusMenuItem.Visible = false;
            loginMenuItem.Visible = true;
            loginMenuItem.Enabled = true;
            logoutMenuItem.Visible = false;

            if (onLoginStatusChange != null)
            {
                onLoginStatusChange();
            }
        }

        /**
         * Actions
         */
        public void PublishButton_Click(CommandBarButton Ctrl, ref Boolean CancelDefault)
        {
            // A new modal dialog on every click; the field keeps only the last one.
            publishWorksheetDialog = new PublishWorksheetDialog(this, egSession);
            publishWorksheetDialog.ShowDialog();
        }

        public void SaveWorkbookButton_Click(CommandBarButton Ctrl, ref Boolean CancelDefault)
        {
            // Runs only when the workbook remembered by UpdateMenu has exactly one OPENED_WORKBOOK
            // entry. Because of the && order, no confirmation is asked without one, and the prompt
            // defaults to No.
            List<ConfigEntry> entryList = EditGridExcelAddin.ConfigTable.getBookEntryListByType(getCurrentWorkbook(), ConfigEntry.OPENED_WORKBOOK);
            if (entryList != null && entryList.Count == 1 && MessageBox.Show("Are you sure you would like to save this workbook to EditGrid ?", "Save EditGrid Workbook", 
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                SaveEditGridWorkbookController controller = new SaveEditGridWorkbookController((SubscribedWorkbookEntry)entryList[0]);
                controller.Process(Type.Missing);
            }
        }

        public void OpenWorkbookButton_Click(CommandBarButton Ctrl, ref Boolean CancelDefault)
        {
            EditGridProcessController controller = new OpenWorkbookController(this, egSession);
            // The dialog gets the controller's process delegate, not the controller, and opens in
            // READ_ONLY_MODE.
            openDialog = new OpenEditGridFileDialog("Open EditGrid Workbook", "Open", egSession, this, controller.getProcessDelegate(), false, OpenEditGridFileDialog.READ_ONLY_MODE);
            openDialog.ShowDialog();
        }

        public void AboutButton_Click(CommandBarButton Ctrl, ref Boolean CancelDefault)
        {
            // The version shown comes from the add-in settings.
            aboutDialog = new AboutEditGridExcelPlus(Properties.Settings.Default.versionNumber);
            aboutDialog.ShowDialog();
        }

        public void HelpButton_Click(CommandBarButton Ctrl, ref Boolean CancelDefault)
        {
            helpDialog = new HelpDialog();
            // Show rather than ShowDialog: Excel stays usable, and each click opens another help
            // window.
            helpDialog.Show();
        }

        public void ConnectButton_Click(CommandBarButton Ctrl, ref Boolean CancelDefault)
        {
            // Returning while connected makes the Connected button a no-op, so only Disconnected
            // starts a connection.
            if (egSession.Connected)
                return;
            try
            {
                egSession.Connect();
            }
            catch (Exception exp)
            {
                // The Internet Explorer hint is added only when the proxy setting says to use
                // those connection settings.
                MessageBox.Show("Failed to connect to EditGrid Server.\n\nError: " + exp.Message + (Properties.Settings.Default.ProxyUseIESettings ? "\n\nPlease check whether you have correctly configured Internet Explorer's Connection Settings." : ""));
            }
        }

        public void LoginButton_Click(CommandBarButton Ctrl, ref Boolean CancelDefault)
        {
            DisplayLoginForm();
        }

        public void LogoutButton_Click(CommandBarButton Ctrl, ref Boolean CancelDefault)
        {
            LogoutCurrentUser();
        }

        public void SubscribeSheetButton_Click(CommandBarButton Ctrl, ref Boolean CancelDefault)
        {
            DisplaySubscribeSheetForm();
        }

        public void SyncRegionButton_Click(CommandBarButton Ctrl, ref Boolean CancelDefault)
        {
            // A closed modal form is no longer Visible, so in practice each click builds a new
            // form; the old one is reused only while it is still shown.
            if (syncRegionForm == null || (syncRegionForm != null && syncRegionForm.Visible == false))
            {
                syncRegionForm = new SyncRegionForm(this.egSession, this);
            }

            syncRegionForm.ShowDialog();
        }

        public void ManageMappingButton_Click(CommandBarButton Ctrl, ref Boolean CancelDefault)
        {
            DisplayManageMappingsForm();
        }

        /// <summary>
        /// Does nothing until the mappings form has been opened once; after that it refreshes the
        /// controller from the latest opening.
        /// </summary>
        public void RefreshManageMappingForm()
        {
            if (manageMappingController != null)
            {
                manageMappingController.Refresh();
            }
        }

        /// <summary>
        /// Set only by UpdateMenu and read by SaveWorkbookButton_Click, so Save acts on the
        /// workbook from the last menu update, not necessarily the one now active.
        /// </summary>
        Workbook currentWorkbook = null;
        public Workbook getCurrentWorkbook() 
        {
            return currentWorkbook;
        }

        public delegate void UpdateUIDelegate();
        /// <summary>
        /// Save is enabled only for a workbook with a subscribed entry.
        /// </summary>
        public void UpdateMenu(Workbook workbook)
        {
            currentWorkbook = workbook;
            if (workbook != null)
            {
                List<ConfigEntry> entryList = EditGridExcelAddin.ConfigTable.getBookEntryListByType(workbook, ConfigEntry.OPENED_WORKBOOK);
                if (entryList != null && entryList.Count >= 1)
                {
                    saveWorkbookMenuItem.Enabled = true;
                }
                else
                {
                    saveWorkbookMenuItem.Enabled = false;
                }

                // These three need only some workbook; connection and login are not checked here.
                publishMenuItem.Enabled = true;
                subscribeSheetMenuItem.Enabled = true;
                manageMappingMenuItem.Enabled = true;

                // Type 7 entries on the active sheet block Sync Region, so a sheet can have only
                // one. A chart sheet has no cells, so it has no Sync Region either.
                Worksheet activeSheet = workbook.ActiveSheet as Worksheet;
                // Example: an active sheet named Data with no SYNCED_REGION entries gives an empty
                // list, and Sync Region is enabled; with one entry it is disabled.
                List<ConfigEntry> entries = activeSheet == null ? null : EditGridExcelAddin.ConfigTable.getSheetEntryListByType(workbook.Name, activeSheet.Name, ConfigEntry.SYNCED_REGION);
                if (activeSheet != null && (entries == null || entries.Count == 0))
                {
                    syncRegionMenuItem.Enabled = true;
                }
                else
                {
                    syncRegionMenuItem.Enabled = false;
                }
            }
            else
            {
                // With no workbook, every item that needs a workbook is off; disconnectedHandler
                // reaches this branch through UpdateMenu(null).
                saveWorkbookMenuItem.Enabled = false;
                publishMenuItem.Enabled = false;
                subscribeSheetMenuItem.Enabled = false;
                manageMappingMenuItem.Enabled = false;
                syncRegionMenuItem.Enabled = false;
            }
        }

        public void LogoutCurrentUser()
        {
            // Uses the add-in's static session. Only a result equal to OPERATION_FAILED is
            // reported; any other result passes silently here.
            String result = EditGridExcelAddin.Session.LogoutCurrentUser();

            if (result.Equals(EditGridSession.OPERATION_FAILED))
            {
                MessageBox.Show("Sorry there is problem logging you out, please try again later.");
            }
        }

        public void DisplaySubscribeSheetForm()
        {
            // Same dialog as Open Workbook, but driven by a SubscribeSheetController and with true
            // in place of false; openDialog holds whichever was opened last.
            EditGridProcessController controller = new SubscribeSheetController(this, egSession);
            openDialog = new OpenEditGridFileDialog("Subscribe to EditGrid Worksheet", "Open", egSession, this, controller.getProcessDelegate(), true, OpenEditGridFileDialog.READ_ONLY_MODE);
            openDialog.ShowDialog();
        }

        public void DisplayManageMappingsForm()
        {
            // Replaced on each call, so RefreshManageMappingForm reaches the newest form.
            manageMappingController = new ManageMappingFormController(this);
            manageMappingController.ShowForm();
        }

        public void DisplayLoginForm()
        {
            // Modal, and a new form is built on each call.
            loginForm = new LoginForm(this);
            loginForm.ShowDialog();
        }
    }
}

/*
 * Lets the user pick a spreadsheet or worksheet from a remote session and passes its resource path
 * to a callback. Loading starts in the Load handler: workspaces and spreadsheets are fetched on a
 * background delegate and painted back on the UI thread through Invoke. Choosing a workspace, a
 * filter button or a list item updates shared selection fields and the Permalink text box, which
 * OpenPermalink parses to either show worksheets or close and call onObjectSelected. The workspace
 * and spreadsheet lists are static, so every instance shares them, and a HistoryStack records each
 * visited location for the Back picture.
 */
using RenleTec.API.Client;
using EvbeDex.Controller;
using EvbeDex.Interface;
using EvbeDex.Properties;
using log4net;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using EvbeDex.RenleTec;
using EvbeDex.Utils;

namespace EvbeDex 
{
	public partial class OpenEditGridFileDialog : EditGridForm
	{
		protected readonly ILog logger = LogManager.GetLogger(typeof(OpenEditGridFileDialog));

		/// <summary>
		/// Values for openMode, checked by goodToOpen and unlockSpreadsheetIfNeeded; any other
		/// value makes goodToOpen return false for every spreadsheet, so nothing can be opened.
		/// </summary>
		public const int READ_ONLY_MODE = 1;
		public const int READ_WRITE_MODE = 2;

		/// <summary>
		/// Supplies the login form and the onLoginStatusChange event this dialog subscribes to in
		/// its constructors.
		/// </summary>
		public EditGridMenu editgridMenu;

		/// <summary>
		/// Created or cleared on each Load, so history never carries over from an earlier showing
		/// of the same dialog.
		/// </summary>
		private HistoryStack accessStack;

        /// <summary>
        /// Set by OpenOthersPublicWorkspace and read back by AddPublicWorkspaceByForm and
        /// AddPublicWorkspace(String, String) after the search form closes.
        /// </summary>
        private OpenPublicWorkspaceForm findWorkspaceForm;

		/// <summary>
		/// Item bound to WorkspaceComboBox; repaintWorkspaceList names the properties "Lable" and
		/// "ResourcePath" as DisplayMember and ValueMember strings, so renaming either property
		/// silently breaks the combo box text or SelectedValue.
		/// </summary>
		public class WorkspaceSelectionItem
		{
			private String label;
			private String resourcePath;
			/// <summary>
			/// True for workspaces taken from cachedPublicWorkspaceList; WorkspaceSelectionChange
			/// copies it into isSelectedWorkspacePublic to choose public or active spreadsheet
			/// queries.
			/// </summary>
			public bool isPublicWorkspace;

            public WorkspaceSelectionItem(String label, String resourcePath, bool isPublicWorkspace)
			{
				this.Lable = label;
				this.ResourcePath = resourcePath;
				this.isPublicWorkspace = isPublicWorkspace;
			}

			public String Lable
			{
				get { return label; }
				set { label = value; }
			}

			public String ResourcePath
			{
				get { return resourcePath; }
				set { resourcePath = value; }
			}
		}

		private int openMode;

		// if the dialog is used to search worksheets as well as spreadsheet
		private bool searchWorksheet;

		/// <summary>
		/// Tells the hover handlers which filter button counts as selected: true means the All
		/// button, false the Active button.
		/// </summary>
		private bool showingAllSpreadsheets;

        /// <summary>
        /// Static, so the lists are shared by all instances; a public workspace found in one dialog
        /// still appears the next time one opens.
        /// </summary>
        private static List<Workspace> userWorkspaceList;
        private static List<Spreadsheet> loadedSpreadsheetList;
        private List<Sheet> loadedWorksheetList;
        private static List<Workspace> cachedPublicWorkspaceList = new List<Workspace>();
        
		/// <summary>
		/// Resource path of the workspace whose spreadsheets are loaded; null until the first load,
		/// which then picks the current user's own workspace.
		/// </summary>
		private String selectedWorkspace;
		private String selectedSpreadsheetPath;
		private String selectedWorksheetPath;

		/// <summary>
		/// Receives the chosen spreadsheet or worksheet resource path after the dialog has closed.
		/// </summary>
		private EditGridProcessController.ProcessDelegate onObjectSelected;
		
		/// <summary>
		/// Base URI plus spreadsheet path; WorksheetListSelectionChanged appends "/" and a sheet
		/// name to it to build a worksheet permalink.
		/// </summary>
		private String spreadsheetPermalink;

		/// <summary>
		/// Unopenable spreadsheets are put in this group and drawn gray by
		/// repaintSpreadsheetListView.
		/// </summary>
		private ListViewGroup CannotOpenGroup = new ListViewGroup("Cannot Open");
        /// <summary>
        /// Starts true but is overwritten by UpdateSelectedWorkspace before any spreadsheet query
        /// reads it.
        /// </summary>
        private bool isSelectedWorkspacePublic = true;

		/// <summary>
		/// Builds only the controls; session, menu and callback stay unset.
		/// </summary>
		public OpenEditGridFileDialog()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Takes the callback from the controller; the other constructor takes it directly.
		/// Subscribing to onLoginStatusChange makes a login or logout reload the workspace list;
		/// OpenSpreadsheet and OpenWorksheet remove the subscription before closing. Title and
		/// button text are set after InitializeComponent, which would otherwise overwrite them with
		/// the designer defaults.
		/// </summary>
		public OpenEditGridFileDialog(String formName, String okayButtonName, EditGridSession egSession, EditGridMenu editgridMenu, EditGridProcessController controller, bool searchWorksheet, int openMode) : base(egSession)
		{
			this.egSession = egSession;
			this.editgridMenu = editgridMenu;
			this.onObjectSelected = controller.getProcessDelegate();
			this.searchWorksheet = searchWorksheet;
			this.openMode = openMode;
			this.editgridMenu.onLoginStatusChange += UpdateUserWorkspaceList;
			
			InitializeComponent();
			
			this.Text = formName;
			okayButton.Text = okayButtonName;
		}

		public OpenEditGridFileDialog(String formName, String okayButtonName, EditGridSession egSession, EditGridMenu editgridMenu, EditGridProcessController.ProcessDelegate processDelegate, bool searchWorksheet, int openMode) : base(egSession)
		{
			this.egSession = egSession;
			this.editgridMenu = editgridMenu;
			this.searchWorksheet = searchWorksheet;
			this.onObjectSelected = processDelegate;
			this.openMode = openMode;
			this.editgridMenu.onLoginStatusChange += UpdateUserWorkspaceList;
			
			InitializeComponent();
			
			this.Text = formName;
			okayButton.Text = okayButtonName;
		}
		
		/// <summary>
		/// Runs the base behaviour, then on the UI thread disables both lists, the combo box, the
		/// Open button and the permalink box, swaps the login and find pictures to their disabled
		/// images and grays both filter buttons.
		/// </summary>
		protected override void disableForm()
		{
			base.disableForm();
			
			Invoke(new EditGridMenu.UpdateUIDelegate(delegate() {
				SpreadsheetListView.Enabled = false;
				
				WorksheetListView.Enabled = false;
				WorkspaceComboBox.Enabled  = false;
			
				okayButton.Enabled = false;
				
				setEnableLoginButton(false);
				setEnableFindWorkspaceButton(false);
				
				setEnableAllSpreadsheetButton(false, false);
				setEnableActiveSpreadsheetButton(false, false);
				
				Permalink.Enabled = false;
				
			}));
		}

		/// <summary>
		/// Load handler. The disabled Back picture is shown because no history exists yet;
		/// trackHistory swaps in the enabled one once an entry is pushed.
		/// </summary>
		private void OnOpenDialog(object sender, EventArgs e)
		{
			DisabledBackButton.Visible = true;
			
			if(accessStack == null)
			{
				accessStack = new HistoryStack();
			}
			else
			{
				accessStack.Clear();
			}
			
			UpdateUserWorkspaceList();
		}

		/** This method must be called before the dialog is show **/
		public void SetBackButtonEvent(EventHandler eventHandler)
		{
			// Adds to the Back handler already wired in the designer, so both run on a click.
			EnabledBackButton.Click += eventHandler;
			EnabledBackButton.Visible = true;
		}

        /// <summary>
        /// Precondition: findWorkspaceForm must be set, which OpenOthersPublicWorkspace does before
        /// the search form can call back; the workspace is built from that form's organisationName
        /// and workspaceName.
        /// </summary>
        public void AddPublicWorkspace(String organisationName, String workspaceName)
		{
			Workspace publicWorkspace = new Workspace(findWorkspaceForm.organisationName, findWorkspaceForm.workspaceName);
			cachedPublicWorkspaceList.Add(publicWorkspace);
		}

        /// <summary>
        /// Returns whether the spreadsheet may be tried again after a password prompt. Example: in
        /// READ_ONLY_MODE a PROTECTED_READ_ONLY sheet needs unlocking, so UnlockSpreadsheetForm is
        /// shown modally and its unlocked flag is returned; in READ_WRITE_MODE a READ_ONLY sheet
        /// needs no unlock and true is returned, leaving goodToOpen to refuse it.
        /// </summary>
        protected bool unlockSpreadsheetIfNeeded(Spreadsheet spreadsheetObject)
		{
			String permission = ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheetObject);
			bool needUnlock = false;
			
			if(openMode.Equals(READ_ONLY_MODE)) 
			{
				if(permission.Equals(Constants.PROTECTED_READ_ONLY) || permission.Equals(Constants.PROTECTED_READ_WRITE))
				{
					needUnlock = true;
				}
			}
			else if(openMode.Equals(READ_WRITE_MODE))
			{
				if(permission.Equals(Constants.READ_PROTECTED_WRITE) || permission.Equals(Constants.PROTECTED_READ_WRITE))
				{
					needUnlock = true;
				}
			}
			
			if(needUnlock) 
			{
				UnlockSpreadsheetForm unlockSpreadsheetForm = new UnlockSpreadsheetForm(spreadsheetObject);
				unlockSpreadsheetForm.ShowDialog();
				return unlockSpreadsheetForm.unlocked;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Also the onLoginStatusChange handler. The loading message is shown synchronously, then
		/// the delegate runs on a thread-pool thread through BeginInvoke so the session calls do
		/// not hold the UI thread.
		/// </summary>
		public void UpdateUserWorkspaceList()
		{
			// background process: workspace list, then update UI
			showLoadingMsg(SpreadsheetListView, WorksheetListView);
			MethodInvoker invoker = new MethodInvoker(delegate() {
                try
                {
                    // When logged out the user list is emptied, so only cached public workspaces
                    // can be shown.
                    if (egSession.isUserLoggedIn())
                    {
                        userWorkspaceList = egSession.GetUserWorkspaces();
                        // Only the first load chooses a workspace; later reloads keep the user's
                        // current choice and record no new history.
                        if (selectedWorkspace == null)
                        {
                            UpdateSelectedWorkspace(egSession.CurrentUser.ResourcePath, false);
                            trackHistory(egSession.CurrentUser.ResourcePath, HistoryStack.ACTIVE_WORKSPACE);
                        }
                    }
                    else
                    {
                        userWorkspaceList = new List<Workspace>();
                    }

                    // Skips painting when the form has no window handle, since Invoke needs one.
                    if (IsHandleCreated)
                    {
                        Invoke(new EditGridMenu.UpdateUIDelegate(UpdateComponents));
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including one from the session, ends up as a message shown
                    // through InvokeShowErrorMsg.
                    InvokeShowErrorMsg(e.Message);
                }
			});
			
			invoker.BeginInvoke(null, null);
		}

        /// <summary>
        /// Sets the selection and fetches its spreadsheets: public spreadsheets for a public
        /// workspace, active spreadsheets otherwise. Callers repaint afterwards; this does not
        /// touch the UI.
        /// </summary>
        private void UpdateSelectedWorkspace(String wpResourcesPath, bool isPublicWorkspace)
        {
            selectedWorkspace = wpResourcesPath;
            isSelectedWorkspacePublic = isPublicWorkspace;
            if (isPublicWorkspace)
            {
                loadedSpreadsheetList = egSession.GetPublicSpreadsheetsByWorkspacePath(selectedWorkspace);
            }
            else
            {
                loadedSpreadsheetList = egSession.GetActiveSpreadsheetsByWorkspacePath(selectedWorkspace);
            }
        }

        // Called when finished UpdateUserWorkspaceList
		public void UpdateComponents() 
		{
			// background process: update UI
			MethodInvoker invoker = new MethodInvoker(delegate() {	
				Invoke(new EditGridMenu.UpdateUIDelegate(delegate() {
					// The login picture is enabled only while nobody is logged in.
					setEnableLoginButton(!egSession.isUserLoggedIn());
				
					// With no workspace of either kind there is nothing to select, so a hint row
					// replaces the list and both controls are disabled.
					if(cachedPublicWorkspaceList.Count == 0 && userWorkspaceList.Count == 0) 
					{
						WorkspaceComboBox.Enabled = false;
						
						SpreadsheetListView.Items.Clear();
						SpreadsheetListView.Items.Add(new ListViewItem("Please login or find user's public spreadsheets"));
						SpreadsheetListView.Enabled = false;
					}
					else
					{
						repaintWorkspaceList();
						repaintSpreadsheetListView();
					}
				}));
			});
			
			invoker.BeginInvoke(null, null);
		}
		
		/// <summary>
		/// Only pictures whose names start with "Enable" get a hover border, so the Disabled*
		/// pictures never look clickable.
		/// </summary>
		private void ButtonOnMouseHover(object sender, EventArgs e) 
		{
			PictureBox button = (PictureBox)sender;
			
			if(button.Name.StartsWith("Enable")) 
			{
				button.BorderStyle = BorderStyle.FixedSingle;
			}
		}

		private void ButtonOnMouseLeave(object sender, EventArgs e) 
		{
			PictureBox button = (PictureBox)sender;
				
			button.BorderStyle = BorderStyle.None;
		}

		/// <summary>
		/// Each enabled picture has a disabled twin at the same location in the designer; showing
		/// exactly one of the pair switches which image the user sees.
		/// </summary>
		private void setEnableFindWorkspaceButton(bool show)
		{
			DisabledFindUserButton.Visible = !show;
			EnabledFindUserButton.Visible = show;
		}
		
		private void setEnableLoginButton(bool show) 
		{
			DisabledLoginButton.Visible = !show;
			EnabledLoginButton.Visible = show;
		}

		private void setEnableBackButton(bool show)
		{
			DisabledBackButton.Visible = !show;
			EnabledBackButton.Visible = show;
		}
		
		/// <summary>
		/// Image indices refer to largeIconList: 2 is the coloured All icon, 3 its gray form. When
		/// isSelected is true the button also becomes the current filter and takes focus.
		/// </summary>
		private void setEnableAllSpreadsheetButton(bool enable, bool isSelected)
		{
			if(enable)
			{
				ShowAllSpreadsheetsButton.Enabled = true;
				ShowAllSpreadsheetsButton.ImageIndex = 2;
			
				if(isSelected)
				{
					showingAllSpreadsheets = true;
					setFilterButtonOnFocus(ShowAllSpreadsheetsButton);
				}
			}
			else
			{
				ShowAllSpreadsheetsButton.Enabled = false;
				ShowAllSpreadsheetsButton.ImageIndex = 3;
			}
		}
		
		/// <summary>
		/// Same as setEnableAllSpreadsheetButton for the Active button, using image 0 or its gray
		/// form 1, and clearing showingAllSpreadsheets when selected.
		/// </summary>
		private void setEnableActiveSpreadsheetButton(bool enable, bool isSelected)
		{
			if(enable)
			{
				ShowActiveSpreadsheetButton.Enabled = true;
				ShowActiveSpreadsheetButton.ImageIndex = 0;
			
				if(isSelected)
				{
					showingAllSpreadsheets = false;
					setFilterButtonOnFocus(ShowActiveSpreadsheetButton);
				}
			}
			else
			{
				ShowActiveSpreadsheetButton.Enabled = false;
				ShowActiveSpreadsheetButton.ImageIndex = 1;
			}
		}

		private void EnabledLoginButton_Click(object sender, EventArgs e)
		{
			editgridMenu.DisplayLoginForm();
		}

		/// <summary>
		/// Runs for both deselection and selection, so the Permalink box follows each event; only a
		/// selection changes selectedSpreadsheetPath. The Tag is the resource path stored by
		/// repaintSpreadsheetListView.
		/// </summary>
		private void SpeadsheetListSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
            string resourcePath = (string)e.Item.Tag;
			
			spreadsheetPermalink = egSession.EditGridBaseURI + resourcePath;
			Permalink.Text = spreadsheetPermalink;

            if (e.IsSelected) 
			{
				selectedSpreadsheetPath = resourcePath;
			}
		}

		// Show the worksheet selection after the spreadsheet is selected
		private void ShowWorksheets(object sender, EventArgs e) 
		{
			SpreadsheetListView.Visible = false;
			showLoadingMsg(WorksheetListView, SpreadsheetListView);
			
			MethodInvoker invoker = new MethodInvoker(delegate() {
				try
				{
					logger.Debug("Selected spreadsheet path = " + selectedSpreadsheetPath);

                    Spreadsheet spreadsheetObject = egSession.GetSpreadsheetByResourcePath(selectedSpreadsheetPath);
                    
					loadedWorksheetList = egSession.GetUserWorksheets(spreadsheetObject);
					
					Invoke(new EditGridMenu.UpdateUIDelegate(repaintWorksheetListView));
				}
				catch(RenleTecServiceException)
                {
					loadedWorksheetList = new List<Sheet>();
					Invoke(new EditGridMenu.UpdateUIDelegate(delegate() {
                        WorksheetListView.Visible = false;
                        repaintSpreadsheetListView();
                    }));
					MessageBox.Show("Sorry you do not have permission to see the contained worksheets");
				}
				catch(Exception ex)
                {
					logger.Error(ex.Message);
					logger.Error(ex.StackTrace);

					InvokeShowErrorMsg(ex.Message);
				}
			});
			
			invoker.BeginInvoke(null, null);
		}

        /// <summary>
        /// Close runs before the callback, so the callback sees the dialog already closed; the
        /// handler is removed first so a later login change does not reload this dialog.
        /// </summary>
        private void OpenSpreadsheet(object sender, EventArgs e)
        {
            logger.Debug("selected spreadsheet path :: " + selectedSpreadsheetPath);

            try
            {
                editgridMenu.onLoginStatusChange -= UpdateUserWorkspaceList;

                Close();
                if (onObjectSelected != null)
                {
                    onObjectSelected(selectedSpreadsheetPath);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                logger.Error(ex.StackTrace);

                InvokeShowErrorMsg(ex.Message);
            }
        }
        
		/// <summary>
		/// Forces a handle so Invoke works even before the form is shown. The list is cleared,
		/// given one "Loading" row and disabled until the repaint, while the other list is hidden.
		/// </summary>
		private void showLoadingMsg(ListView listView, ListView hideListView) 
		{
			if(!IsHandleCreated) { CreateHandle(); }

			Invoke(new EditGridMenu.UpdateUIDelegate(delegate() {
				hideListView.Visible = false;
				                    
				listView.Visible = true;
                listView.Enabled = false;
                listView.Items.Clear();
                listView.Items.Add(new ListViewItem("Loading ... "));
			}));
		}

		/// <summary>
		/// Public workspaces are listed first, then the user's, and one index counts across both so
		/// selectedIndex matches the combined order. Example: with 2 public and 3 user workspaces
		/// where selectedWorkspace is the second user one, the index reaches 3 there. If nothing
		/// matches, index 0 is selected and the filter buttons are left as they were.
		/// </summary>
		private void repaintWorkspaceList()
		{
			// populate workspace list box
			if(userWorkspaceList.Count > 0 || cachedPublicWorkspaceList.Count > 0)
			{
				List<WorkspaceSelectionItem> workspaceSelectionItemList = new List<WorkspaceSelectionItem>();
				int index = 0;
				int selectedIndex = 0;
                
				if(cachedPublicWorkspaceList != null && cachedPublicWorkspaceList.Count > 0)
				{
					foreach(Workspace publicWorkspace in cachedPublicWorkspaceList)
					{
						// Public workspaces are labelled with their resource path; only the user's
						// own workspace is relabelled below.
						workspaceSelectionItemList.Add(new WorkspaceSelectionItem(publicWorkspace.ResourcePath, publicWorkspace.ResourcePath, true));
						if(publicWorkspace.ResourcePath.Equals(selectedWorkspace))
						{
							selectedIndex = index;
							
							// A public workspace offers only the All filter, already selected.
							setEnableAllSpreadsheetButton(true, true);
							setEnableActiveSpreadsheetButton(false, false);
						}
						
						index++;
					}
				}

				if(userWorkspaceList != null && userWorkspaceList.Count > 0)
				{
					foreach(Workspace userWorkspace in userWorkspaceList)
					{
						// if current user, rename it as "My Workspace"
						if(userWorkspace.WorkspaceName.Equals(egSession.CurrentUser.Login))
						{
							workspaceSelectionItemList.Add(new WorkspaceSelectionItem("My Workspace", userWorkspace.ResourcePath, false));
						}
						else
						{
							workspaceSelectionItemList.Add(new WorkspaceSelectionItem(userWorkspace.WorkspaceName, userWorkspace.ResourcePath, false));
						}
						
						if(userWorkspace.ResourcePath.Equals(selectedWorkspace)) 
						{
							selectedIndex = index;
							
							// A user workspace offers both filters, with Active selected because
							// UpdateSelectedWorkspace loads active spreadsheets for it.
							setEnableAllSpreadsheetButton(true, false);
							setEnableActiveSpreadsheetButton(true, true);
						}
						
						index++;
					}					
				}
				
				WorkspaceComboBox.Enabled = true;
				WorkspaceComboBox.DataSource = workspaceSelectionItemList;
				WorkspaceComboBox.DisplayMember = "Lable";
				WorkspaceComboBox.ValueMember = "ResourcePath";
				WorkspaceComboBox.SelectedIndex = selectedIndex;
			}
			else
			{
				WorkspaceComboBox.Enabled = false;
			}
		}
		
		/// <summary>
		/// Maps the permission string to whether the spreadsheet can be opened in the current mode.
		/// In READ_ONLY_MODE, READ_ONLY, READ_WRITE and READ_PROTECTED_WRITE open; in
		/// READ_WRITE_MODE only READ_WRITE does. An unknown permission or mode falls through to
		/// false.
		/// </summary>
		private bool goodToOpen(Spreadsheet spreadsheetObject)
		{
			String permission = ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheetObject);
			logger.Debug("spreadsheet permission = " + permission);
			
			if(openMode.Equals(READ_ONLY_MODE)) 
			{
				switch(permission) 
				{
					case Constants.PRIVATE:
					return false;
					
					case Constants.READ_ONLY:
					return true;
					
					case Constants.READ_WRITE:
					return true;

					case Constants.PROTECTED_READ_ONLY:
					return false;

					case Constants.PROTECTED_READ_WRITE:
					return false;

					case Constants.READ_PROTECTED_WRITE:
					return true;
				}
			}
			else if(openMode.Equals(READ_WRITE_MODE))
			{
				switch(permission) 
				{
					case Constants.PRIVATE:
					return false;
					
					case Constants.READ_ONLY:
					return false;
					
					case Constants.READ_WRITE:
					return true;

					case Constants.PROTECTED_READ_ONLY:
					return false;

					case Constants.PROTECTED_READ_WRITE:
					return false;

					case Constants.READ_PROTECTED_WRITE:
					return false;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Builds every item first and swaps them in with Clear and AddRange, then shows the
		/// spreadsheet list and hides the worksheet list.
		/// </summary>
		private void repaintSpreadsheetListView() 
		{
			ListViewItem[] spreadsheetItems;
			
			// update spreadsheet list view
			if(loadedSpreadsheetList.Count == 0)
			{
				// An empty result becomes one disabled row with ItemIconList image 1, the error
				// icon; it has no Tag, and disabling the list keeps it from being selected.
				spreadsheetItems = new ListViewItem[1]; 
				ListViewItem noSpreadsheetItem = new ListViewItem("No spreadsheets available");
				noSpreadsheetItem.Name = "No Spreadsheet";
				noSpreadsheetItem.ImageIndex = 1;
				spreadsheetItems[0] = noSpreadsheetItem; 
				SpreadsheetListView.Enabled = false;
			}
			else
            {
				spreadsheetItems = new ListViewItem[loadedSpreadsheetList.Count]; 
                
				for(int i=0; i < loadedSpreadsheetList.Count; i++)
				{
					Spreadsheet spreadsheetObject = loadedSpreadsheetList[i];
					ListViewItem item = new ListViewItem(spreadsheetObject.SpreadsheetName);
					item.Name = spreadsheetObject.SpreadsheetName;
					// The second column shows the raw permission string, the same value goodToOpen
					// tests.
					item.SubItems.Add(ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheetObject));
					item.Tag = spreadsheetObject.ResourcePath;
					item.ImageIndex = 0;
                        
					// check the spreadsheet permission, if it cannot open, then display as gray
					// and show those inaccessible spreadsheets in CannotOpenGroup
					if(!goodToOpen(spreadsheetObject))
					{
						item.ForeColor = Color.DarkGray;
						item.Group = CannotOpenGroup;
					}
                     
					spreadsheetItems[i] = item;
				}

				SpreadsheetListView.Enabled = true;
            }
			
			WorksheetListView.Visible = false;
			SpreadsheetListView.Visible = true;
           
            SpreadsheetListView.Items.Clear();
            SpreadsheetListView.Items.AddRange(spreadsheetItems);
		}
		
		// repaint all the worksheets, this is called after get all the worksheets in loadedWorksheetList
		private void repaintWorksheetListView() 
		{
		    // no need to create empty row
			ListViewItem[] worksheetItems = new ListViewItem[loadedWorksheetList.Count]; 
			
			for(int i=0; i < loadedWorksheetList.Count; i++)
			{
				Sheet worksheetObject = loadedWorksheetList[i];
				ListViewItem item = new ListViewItem(worksheetObject.SheetName);
				item.Name = worksheetObject.SheetName;
				item.Tag = worksheetObject.ResourcePath;
				item.ImageIndex = 0;
				
				worksheetItems[i] = item;
			}
			
			WorksheetListView.Enabled = true;
            WorksheetListView.Items.Clear();
            WorksheetListView.Items.AddRange(worksheetItems);
		}
		
		// Called when worksheet item is selected, set permalink to the selected item's resource path
		private void WorksheetListSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			// Uses the item Name, which repaintWorksheetListView sets to the sheet name, not the
			// resource path.
			Permalink.Text = spreadsheetPermalink + "/" + e.Item.Name;
				
			// save the selected item's resource path
			if (e.IsSelected)
			{
				selectedWorksheetPath = (string)e.Item.Tag;
			}
		}
		
		/// <summary>
		/// Same close-then-callback order as OpenSpreadsheet, passing the worksheet path instead.
		/// </summary>
		private void OpenWorksheet(object sender, EventArgs e) 
		{
			try 
			{
				editgridMenu.onLoginStatusChange -= UpdateUserWorkspaceList;

				Close();
				if (onObjectSelected != null) 
				{
					onObjectSelected(selectedWorksheetPath);
				}
			} 
            catch (System.Net.WebException ex)
            {
                InvokeShowErrorMsg(ex.Message);
            }
			catch (Exception ex) 
			{
				InvokeShowErrorMsg(ex.Message);
			}
		}

		/*
		* Mouse events for filter button
		*/
		private void FilterAllSpreadButton_MouseHover(object sender, EventArgs e)
		{
			// The All button counts as selected while showingAllSpreadsheets is true; the Active
			// handlers below pass the opposite.
			FilterButton_MouseHover((Button)sender, showingAllSpreadsheets);
		}
		
		private void FilterAllSpreadButton_MouseLeave(object sender, EventArgs e)
		{
			FilterButton_MouseLeave((Button)sender, showingAllSpreadsheets);
		}
		
		private void FilterActiveSpreadButton_MouseHover(object sender, EventArgs e)
		{
			FilterButton_MouseHover((Button)sender, !showingAllSpreadsheets);
		}
		
		private void FilterActiveSpreadButton_MouseLeave(object sender, EventArgs e)
		{
			FilterButton_MouseLeave((Button)sender, !showingAllSpreadsheets);
		}
		
		/// <summary>
		/// Removes the hover border again, but leaves the selected or disabled filter button
		/// unchanged.
		/// </summary>
		private void FilterButton_MouseLeave(Button filterButton, bool isSelected) 
		{
			if(filterButton.Enabled && !isSelected)
			{
				filterButton.FlatStyle = FlatStyle.Flat;
                filterButton.FlatAppearance.BorderSize = 0;
                filterButton.FlatAppearance.BorderColor = Color.White;
			}
		}

		/// <summary>
		/// A hover draws a 1 pixel light gray border only on an enabled button that is not the
		/// current filter.
		/// </summary>
		private void FilterButton_MouseHover(Button filterButton, bool isSelected) 
		{
			if(filterButton.Enabled && !isSelected)
			{
                filterButton.FlatAppearance.BorderSize = 1;
                filterButton.FlatAppearance.BorderColor = Color.LightGray;
			}
		}
		
		/// <summary>
		/// Reloads active spreadsheets of selectedWorkspace in the background, then repaints, marks
		/// Active as the current filter and records an ACTIVE_WORKSPACE history entry.
		/// </summary>
		private void ShowActiveSpreadsheets(object sender, EventArgs e)
		{
            showLoadingMsg(SpreadsheetListView, WorksheetListView);
			MethodInvoker genSpreadsheetsTask = new MethodInvoker(delegate() {
				try
				{
                    loadedSpreadsheetList = egSession.GetActiveSpreadsheetsByWorkspacePath(selectedWorkspace);
				
					Invoke(new EditGridMenu.UpdateUIDelegate(delegate() {
						repaintSpreadsheetListView();
					
						showingAllSpreadsheets = false;
			            setFilterButtonOnFocus(ShowActiveSpreadsheetButton);

						trackHistory(selectedWorkspace, HistoryStack.ACTIVE_WORKSPACE);
					}));
				}
				catch(Exception ex)
				{
					InvokeShowErrorMsg(ex.Message);
				}
			});
			genSpreadsheetsTask.BeginInvoke(null, null);
		}
		
		/// <summary>
		/// Public workspaces use the public query and user workspaces GetAllSpreadsheets. History
		/// uses the combo box SelectedValue, which is the ResourcePath through ValueMember, typed
		/// PUBLIC_WORKSPACE or ALL_WORKSPACE.
		/// </summary>
		private void ShowAllSpreadsheets(object sender, EventArgs e)
		{
			Invoke(new EditGridMenu.UpdateUIDelegate(delegate() {
                WorksheetListView.Visible = false;
				showLoadingMsg(SpreadsheetListView, WorksheetListView);
			}));
			
			MethodInvoker genSpreadsheetsTask = new MethodInvoker(delegate() {
				try
				{
			        if(isSelectedWorkspacePublic)
					{
                        loadedSpreadsheetList = egSession.GetPublicSpreadsheetsByWorkspacePath(selectedWorkspace);
					}
					else
					{
                        loadedSpreadsheetList = egSession.GetAllSpreadsheets(selectedWorkspace);
					}

					Invoke(new EditGridMenu.UpdateUIDelegate(delegate() {
						repaintSpreadsheetListView();
					
						showingAllSpreadsheets = true;
			            setFilterButtonOnFocus(ShowAllSpreadsheetsButton);

						trackHistory((String)WorkspaceComboBox.SelectedValue, isSelectedWorkspacePublic? HistoryStack.PUBLIC_WORKSPACE : HistoryStack.ALL_WORKSPACE);
					}));
				}
				catch(Exception ex)
				{
					InvokeShowErrorMsg(ex.Message);
				}
			});
			genSpreadsheetsTask.BeginInvoke(null, null);
		}
		
		/// <summary>
		/// Border size 0 here together with the hover handlers ignoring the selected button keeps
		/// the current filter without a border.
		/// </summary>
		private void setFilterButtonOnFocus(Button filterButton)
		{
			filterButton.Enabled = true;
			filterButton.Focus();
            filterButton.FlatAppearance.BorderSize = 0;
		}
		
		/// <summary>
		/// Shows the search form modally; AddPublicWorkspaceByForm runs when the form reports
		/// completion.
		/// </summary>
		private void OpenOthersPublicWorkspace(object sender, EventArgs e)
		{
            findWorkspaceForm = new OpenPublicWorkspaceForm();
            findWorkspaceForm.onSubmitCompleted = AddPublicWorkspaceByForm;
            findWorkspaceForm.ShowDialog();
        }

        /// <summary>
        /// Expects a path of at least two '/'-separated parts, e.g. "org/ws" gives org and ws; a
        /// path without '/' throws here, before the background work starts. The workspace is
        /// cached, selected as public and its public spreadsheets loaded, with All as the only
        /// filter.
        /// </summary>
        private void AddPublicWorkspace(String workspacePath)
		{
			String orgName = workspacePath.Split('/')[0];
			String workspaceName = workspacePath.Split('/')[1];

			showLoadingMsg(SpreadsheetListView, WorksheetListView);

			MethodInvoker invoker = new MethodInvoker(delegate() {
				try
				{
					AddPublicWorkspace(orgName, workspaceName);
                    UpdateSelectedWorkspace(workspacePath, true);
                
                    Invoke(new EditGridMenu.UpdateUIDelegate(delegate()
					{
						repaintWorkspaceList();
			            repaintSpreadsheetListView();
						showingAllSpreadsheets = true;
						setFilterButtonOnFocus(ShowAllSpreadsheetsButton);
			            setEnableActiveSpreadsheetButton(false, false);
						setEnableAllSpreadsheetButton(true, false);

						trackHistory(selectedWorkspace, HistoryStack.PUBLIC_WORKSPACE);
					}));
				}
				catch(Exception ex)
				{
					InvokeShowErrorMsg(ex.Message);
				}
			});
			
			invoker.BeginInvoke(null, null);
	
		}

		/// <summary>
		/// Adds nothing when the form says to ignore its input or returned no path.
		/// </summary>
		private void AddPublicWorkspaceByForm()
        {
			if (!findWorkspaceForm.ignoreInput)
			{
				if (findWorkspaceForm.resourcesPath != null)
				{
					AddPublicWorkspace(findWorkspaceForm.resourcesPath);
				}
			}
        }

        /// <summary>
        /// Reselects selectedWorkspace in the combo box and calls WorkspaceSelectionChange
        /// directly, because SelectionChangeCommitted is raised only for user changes. Invoke runs
        /// the delegate before the loop moves on, so the captured i still holds the matching index.
        /// </summary>
        private void ChangeWorkspaceSelectionIndex()
        {
            for (int i = 0; i < WorkspaceComboBox.Items.Count; i++)
            {
                WorkspaceSelectionItem item = (WorkspaceSelectionItem)WorkspaceComboBox.Items[i];
                if (item.ResourcePath.Equals(selectedWorkspace))
                {
                    Invoke(new EditGridMenu.UpdateUIDelegate(delegate()
                    {
                        WorkspaceComboBox.SelectedIndex = i;
                        WorkspaceSelectionChange(null, null);
                    }));

                }
            }
        }

        /// <summary>
        /// Handler for user changes of the combo box, also called by ChangeWorkspaceSelectionIndex.
        /// The public flag is read on the UI thread; loading runs in the background; repainting,
        /// filter buttons and history run back on the UI thread.
        /// </summary>
        private void WorkspaceSelectionChange(object sender, EventArgs e)
		{
            WorkspaceSelectionItem workspace = (WorkspaceSelectionItem)WorkspaceComboBox.SelectedItem;
            if (workspace != null)
            {
                try
                {
                    isSelectedWorkspacePublic = workspace.isPublicWorkspace;
                    MethodInvoker invoker = new MethodInvoker(delegate()
					{
                        try
                        {
                            showLoadingMsg(SpreadsheetListView, WorksheetListView);

                            UpdateSelectedWorkspace(workspace.ResourcePath, isSelectedWorkspacePublic);

                            Invoke(new EditGridMenu.UpdateUIDelegate(delegate()
                            {
                                {
                                    repaintSpreadsheetListView();

                                    // Public workspaces only offer All; user workspaces start on
                                    // Active, matching what UpdateSelectedWorkspace just loaded.
                                    if (isSelectedWorkspacePublic)
                                    {
                                        setEnableActiveSpreadsheetButton(false, false);
                                        setEnableAllSpreadsheetButton(true, true);

                                        trackHistory(selectedWorkspace, HistoryStack.PUBLIC_WORKSPACE);
                                    }
                                    else
                                    {
                                        setEnableActiveSpreadsheetButton(true, true);
                                        setEnableAllSpreadsheetButton(true, false);

                                        trackHistory(selectedWorkspace, HistoryStack.ACTIVE_WORKSPACE);
                                    }
                                }
                            }
                            ));
                        }
                        catch(Exception ex)
                        {
                            InvokeShowErrorMsg(ex.Message);
                        }
                    }); 


                    invoker.BeginInvoke(null, null);

                }
                catch (Exception ex)
                {
                    InvokeShowErrorMsg(ex.Message);
                }
            }
           
         }

		// This method lets user access public spreadsheet by pasting its' permalink
		private void OpenPermalink(object sender, EventArgs e)
		{
            String inputtedPermalink = Permalink.Text;
			
			// Nothing happens for an empty box; any other text must start with one of the two
			// configured base URLs.
			if(inputtedPermalink.Equals("")) return;
			
			// ignore all unrelated URL
			if(!inputtedPermalink.StartsWith(Settings.Default.EditGridURL) && !inputtedPermalink.StartsWith(Settings.Default.EditGridSslURL))
			{
				MessageBox.Show("The inputted permalink is not a valid EditGrid permalink, please check the domain name and try again.");
				return;
			}

			if(inputtedPermalink.StartsWith(Settings.Default.EditGridURL))
			{
				// After the prefix is cut off only the resource path remains, e.g.
				// "Samples/workspace1/tmp" for a spreadsheet.
				inputtedPermalink = inputtedPermalink.Remove(0, Settings.Default.EditGridURL.Length);
			}
			else if(inputtedPermalink.StartsWith(Settings.Default.EditGridSslURL))
			{
				inputtedPermalink = inputtedPermalink.Remove(0, Settings.Default.EditGridSslURL.Length);
			}
			
			// Spreadsheet       "/user/TestMyworkspace/tmp"		more specific		Samples/workspace1/tmp
			// Spreadsheet + WS  "/user/TestMyworkspace/tmp/Sheet3"				Samples/workspace1/tmp/Sheet1	
			// outdated version "/eg_en/user/TestMyworkspace/tmp/Sheet3"
			// outdated version "/eg_en/user/TestMyworkspace/tmp"

			try
			{
				logger.Debug("inputtedPermalink = " + inputtedPermalink);

				// The number of '/' parts chooses the target: 3 means a spreadsheet and 4 a
				// worksheet; any other count is rejected.
				String[] paths = inputtedPermalink.Split('/');
				String inputtedResourcePath = "";

				switch(paths.Length)
				{
					case 3:
					// Spaces in the spreadsheet name become underscores, e.g. "org/ws/my book"
					// becomes "org/ws/my_book"; the worksheet branch below does not do this.
					inputtedResourcePath = paths[0] + "/" + paths[1] + "/" + paths[2].Replace(' ', '_');
					logger.Debug("spreadsheet path = " + inputtedResourcePath);

					// A trailing slash such as "org/ws/" leaves an empty third part, which is not
					// a spreadsheet.
					if(paths[2].Equals("")) 
					{
						MessageBox.Show("The URL is not pointing to a valid EditGrid Spreadsheet, please check the URL and try again.");
					}
					else
					{
						try 
						{
							// Set before the fetch so ShowWorksheets and the SPREADSHEET history
							// entry use this path.
							selectedSpreadsheetPath = inputtedResourcePath;
							Spreadsheet spreadsheetObject = egSession.GetSpreadsheetByResourcePath(inputtedResourcePath);
							if(spreadsheetObject == null) 
							{
								MessageBox.Show("Sorry you do not have permission to access the specified EditGrid Spreadsheet, please login and try again");
								return;
							}
							
							// A protected one asks for its password; once unlocked it is fetched again, as its
							// user-access values then let it open (a Private one needs no unlock and stays refused).
							if(goodToOpen(spreadsheetObject) || unlockSpreadsheetIfNeeded(spreadsheetObject) && goodToOpen(egSession.GetSpreadsheetByResourcePath(inputtedResourcePath))) 
							{
								// Stored so worksheet permalinks built in
								// WorksheetListSelectionChanged start from this spreadsheet.
								spreadsheetPermalink = egSession.EditGridBaseURI + inputtedPermalink;
								
								if(searchWorksheet) 
								{
									ShowWorksheets(null, null);
								
									trackHistory(selectedSpreadsheetPath, HistoryStack.SPREADSHEET);
								}
								else
								{
									OpenSpreadsheet(null, null);
								}
							} 
							else
							{
								MessageBox.Show("The permission level that you have granted on the selected spreadsheet is not high enough for use on this function, please select another spreadsheet",
									"EditGrid",
									MessageBoxButtons.OK,
									MessageBoxIcon.Hand);
								// Grays the selected list row to show it cannot be opened in this
								// mode.
								foreach(ListViewItem item in SpreadsheetListView.SelectedItems) 
								{
									item.ForeColor = Color.DarkGray;
								}
							}
						}
						catch(RenleTecServiceException egException)
						{
							// Permission errors ask the user to log in; any other service error is
							// reported as an invalid URL.
							if(egException.Type == RenleTecServiceExceptionType.PermissionDenied) 
							{
								MessageBox.Show("Sorry you do not have permission to access the specified EditGrid Spreadsheet, please login and try again");
							}
							else
							{
								MessageBox.Show("The URL is not pointing to a valid EditGrid Spreadsheet, please check the URL and try again.");
							}
						}
					}
					break;
					
					case 4:
					// making link to a specific worksheet
					inputtedResourcePath = paths[0] + "/" + paths[1] + "/" + paths[2];
					String worksheetName = paths[3];
					
					if(worksheetName.Equals("")) 
					{
						MessageBox.Show("The URL is not pointing to a valid EditGrid Spreadsheet, please check the URL and try again.");
					}
					else
					{
						try 
						{
							Spreadsheet spreadsheetObject = egSession.GetSpreadsheetByResourcePath(inputtedResourcePath);
							bool found = false;
							// Every sheet with a matching name sets the selection and calls
							// OpenWorksheet.
							foreach(Sheet sheet in spreadsheetObject.GetSheets())
							{
								if(sheet.SheetName.Equals(worksheetName))
								{
									found = true;
									selectedSpreadsheetPath = inputtedResourcePath;
									selectedWorksheetPath = sheet.ResourcePath;
									OpenWorksheet(null, null);
								}
							}
							
							if(!found) 
							{
								MessageBox.Show("The URL is not pointing to a valid EditGrid Worksheet, please check the URL and try again.");
							}	
						}
						catch(RenleTecServiceException egException)
						{
							if(egException.Type == RenleTecServiceExceptionType.PermissionDenied) 
							{
								MessageBox.Show("Sorry you do not have permission to access the specified EditGrid Spreadsheet, please login and try again");
							}
							else
							{
								MessageBox.Show("The URL is not pointing to a valid EditGrid Worksheet, please check the URL and try again.");
							}
						}
					}
					break;
					
					default:
					MessageBox.Show("The URL is not pointing to a valid EditGrid Spreadsheet, please check the URL and try again.");
					break;
				}
			}
			catch(Exception ex) 
			{
				logger.Debug(ex.StackTrace);
				InvokeShowErrorMsg(ex.Message);
			}
        }
          
		/// <summary>
		/// Callers run on either thread, so the Back pictures are switched through Invoke. The
		/// enabled picture shows once at least one earlier location has been pushed.
		/// </summary>
		private void trackHistory(String resourcesPath, int accessType)
		{
			logger.Debug("tracking history :: " + resourcesPath + "/" + accessType);
          	accessStack.trackAccess(resourcesPath, accessType);
          	
          	Invoke((EditGridMenu.UpdateUIDelegate)delegate() 
			{
				if(accessStack.getCount() > 0)
				{
					DisabledBackButton.Visible = false;
					EnabledBackButton.Visible = true;
				}
				else
				{
					DisabledBackButton.Visible = true;
					EnabledBackButton.Visible = false;
				}
          	});
		}
		
		/// <summary>
		/// Pops the previous location and reloads it: workspace entries reselect the workspace
		/// through ChangeWorkspaceSelectionIndex, which records history again; a spreadsheet entry
		/// shows its worksheets again.
		/// </summary>
		private void Back(object sender, EventArgs e)
		{
			HistoryStack.TrackingEntry lastAccess = accessStack.getLastAccess();
           	String resourcesPath = lastAccess.ResourcePath;

			try 
			{
				switch(lastAccess.AccessType)
				{
					case HistoryStack.ACTIVE_WORKSPACE:
                    UpdateSelectedWorkspace(resourcesPath, false);
                    ChangeWorkspaceSelectionIndex();
					break;
					
					// Returns to the workspace, which WorkspaceSelectionChange then shows with the
					// Active filter for a user workspace.
					case HistoryStack.ALL_WORKSPACE:
                    UpdateSelectedWorkspace(resourcesPath, false);
                    ChangeWorkspaceSelectionIndex();
					break;
					
					case HistoryStack.PUBLIC_WORKSPACE:
                    UpdateSelectedWorkspace(resourcesPath, true);
                    ChangeWorkspaceSelectionIndex();
					break;
					
					case HistoryStack.SPREADSHEET:
					selectedSpreadsheetPath = resourcesPath;
					ShowWorksheets(null, null);
					break;
				}
			} 
			catch(RenleTecServiceException)
			{
				MessageBox.Show("The requested location is no longer accessible");
			}
			catch(Exception ex)
			{
	          	InvokeShowErrorMsg(ex.Message);
			}
			
			if(accessStack.getCount() == 0) 
			{
				DisabledBackButton.Visible = true;
			}
		}
		
		/// <summary>
		/// Undo history of visited locations. Example: visiting A then B pushes A and makes B
		/// current, count 1; Back pops A and clears the current entry, so reloading A pushes
		/// nothing and the count returns to 0.
		/// </summary>
		private class HistoryStack
		{
			public const int ACTIVE_WORKSPACE = 1;
			public const int ALL_WORKSPACE = 2;
			public const int PUBLIC_WORKSPACE = 3;
			public const int SPREADSHEET = 4;
			
			/// <summary>
			/// Holds only earlier locations; the current one is kept in lastVisitingEntry until the
			/// next different visit pushes it.
			/// </summary>
			private System.Collections.Stack trackStack = new System.Collections.Stack();
			
			public class TrackingEntry
			{
				public String ResourcePath;
				public int AccessType;
				
				public TrackingEntry(String path, int type)
				{
					this.ResourcePath = path;
					this.AccessType = type;
				}
			}
			
			private TrackingEntry lastVisitingEntry;
			
			/// <summary>
			/// A repeat of the current path with the same type is ignored, so reloading the same
			/// list adds no entry.
			/// </summary>
			public void trackAccess(String resourcesPath, int type) 
			{
				// reload the spreadsheet will cause too much back stack
				if(lastVisitingEntry != null && resourcesPath.Equals(lastVisitingEntry.ResourcePath) && type == lastVisitingEntry.AccessType)
				{
					return;
				}
				if(lastVisitingEntry != null)
				{
					trackStack.Push(lastVisitingEntry);
				}
				lastVisitingEntry = new TrackingEntry(resourcesPath, type);
			}
			
			public TrackingEntry getLastAccess()
			{
				// Clearing the current entry stops the reload after Back from pushing the location
				// just left back onto the stack.
				lastVisitingEntry = null; // last visiting do not call trackAccess so this might not be null
				return (TrackingEntry)trackStack.Pop();
			}
			
			public void Clear()
			{
				if(trackStack != null)
				{
					trackStack.Clear();
				}
				lastVisitingEntry = null;
			}
			
			/// <summary>
			/// Counts only earlier locations, not the current one, which is why trackHistory
			/// enables Back when this is above zero.
			/// </summary>
			public int getCount()
			{
				return trackStack.Count;
			}

		}
	}
}

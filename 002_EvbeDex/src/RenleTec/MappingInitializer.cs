/*
 * Runs region initialisation for a list of config entries behind a modal wait dialog. The
 * constructor builds a delegate that calls InitRegion on each entry with its index and two
 * callbacks. On success a callback marks that index in a bool array and closes the dialog once
 * every slot is set; on failure it closes the dialog at once. StartInitializeMappings creates the
 * dialog, starts the delegate asynchronously when the dialog is shown, and blocks in ShowDialog
 * until a callback closes it.
 */
using System;

using System.Collections.Generic;
using System.Reflection;
using EvbeDex.Entity;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using EvbeDex.Interface;
using RenleTec.API.Client;

namespace EvbeDex.RenleTec
{
    public class MappingInitializer
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(MappingInitializer));


        public List<ConfigEntry> mappingList = new List<ConfigEntry>();

        bool[] mappingCheckList;

        InitializeMappingsDialog initDialog = null;

        MethodInvoker initInvoker;

        public MappingInitializer(List<ConfigEntry> mappingList, Workbook initializingWorkbook) 
        {
            // For a null or empty list, initInvoker stays null and mappingList keeps its empty
            // default, so StartInitializeMappings shows nothing.
            if ((mappingList == null) || (mappingList.Count == 0))
                return;

            this.mappingList = mappingList;

            mappingCheckList = new bool[mappingList.Count];

            initInvoker = delegate
            {
                //Do rest api call
                for(int i=0;i<mappingList.Count; i++)
                {
                    ConfigEntry mapping = mappingList[i];

                    ConfigEntry.OnInitCompleted initHandler = delegate(int passingIndex)
                    {
                        // Negative indexes are ignored. E.g. with three entries reporting 2, 0 and
                        // 1, the dialog closes on the third call.
                        if (passingIndex >= 0)
                        {
                            mappingCheckList[passingIndex] = true;
                            if (isInitializeComplete())
                            {
                                logger.Debug("++ Remove Protection from workbook :: " + initializingWorkbook.Name + "++");

                                // Invoke runs Close on the thread that owns the dialog.
                                if (initDialog != null)
                                    initDialog.Invoke(new EditGridMenu.UpdateUIDelegate(
                                        delegate()
                                        {
                                            initDialog.Close();
                                        }
                                        ));
                            }
                        }
                    };

                    Request.onFailureHandler initFailHandler = delegate(String errorMsg)
                    {
                        logger.Debug("Initializer abort initDialog thread due to request failure");
                        if (initDialog != null)
                            initDialog.Invoke(new EditGridMenu.UpdateUIDelegate(
                                delegate()
                                {
                                    initDialog.Close();
                                }
                                ));
                    };

                    // The loop index goes to InitRegion so that each callback sets its own entry's
                    // slot.
                    mapping.InitRegion(initHandler, initFailHandler, i);
                }
            };
        }
        
        public void StartInitializeMappings()
        {
              logger.Debug("Start init with Init Dialog");
             // With no mappings there is nothing to initialise, so no dialog is shown.
             if (initInvoker == null)
                 return;
             // The delegate runs asynchronously once the dialog shows, so a mapping that completes
             // at once still finds the dialog there to close.
             initDialog = new InitializeMappingsDialog();
             // BeginInvoke on the delegate runs it on a thread-pool thread, leaving the UI thread
             // free to pump messages for the dialog.
             initDialog.Shown += delegate { initInvoker.BeginInvoke(null, null); };
             initDialog.ShowDialog();

        }

        /// <summary>
        /// True only when every slot has been set.
        /// </summary>
        private bool isInitializeComplete()
        {
            bool complete = true;

            for (int i = 0; i < mappingCheckList.Length; i++)
                if (!mappingCheckList[i])
                    complete = false;
        
            return complete;
        }



    }
}

/*
 * Base class for controllers that do their work in the virtual Process, which getProcessDelegate
 * wraps as a ProcessDelegate so callers can invoke it with a path string. Subclasses share the
 * logger, the excelService taken from the add-in, and getConfigWorksheet. getConfigWorksheet needs
 * editGridMenu to be set first, because the constructor leaves it null.
 */
using System;
using EvbeDex.Interface;
using log4net;
using Microsoft.Office.Core;
using System.Reflection;
using RenleTec.API.Client;
using EvbeDex.Entity;
using EvbeDex.Utils;
using System.Windows.Forms;
using EvbeDex.RenleTec;
using Excel = Microsoft.Office.Interop.Excel;

namespace EvbeDex.Controller
{
    public abstract class EditGridProcessController
    {
        public delegate void ProcessDelegate(string selectedResourcesPath);

        protected EditGridMenu editGridMenu;
        protected readonly ILog logger = LogManager.GetLogger(typeof(EditGridProcessController));
        protected ExcelService excelService = EditGridExcelAddin.excelService;
        protected EditGridSession egSession;

        protected EditGridProcessController()
        {
        }
 

        protected Excel.Worksheet getConfigWorksheet()
        {
            Excel.Worksheet configWorksheet = excelService.GetWorksheetBySheetname(editGridMenu.getCurrentWorkbook(), EditGridExcelAddin.CONFIG_SHEET_NAME);

            // When the current workbook has no config sheet yet, a hidden one is added, so later
            // calls find and return that same sheet rather than adding another.
            if (configWorksheet == null)
            {
                configWorksheet = excelService.AddWorksheet(editGridMenu.getCurrentWorkbook(), EditGridExcelAddin.CONFIG_SHEET_NAME, Excel.XlSheetVisibility.xlSheetHidden, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            } 
            return configWorksheet;
        }

        public virtual void Process(object param)
        {
            logger.Info("Link Method not specified");
        }

        public ProcessDelegate getProcessDelegate()
        {
            return new ProcessDelegate(Process);
        }


    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using EvbeDex.Entity;
using log4net;
using Excel = Microsoft.Office.Interop.Excel;

namespace EvbeDex.Utils
{
    /// <summary>
    /// A thread that compares, every second, the text each cell of a region shows with the text
    /// last recorded for it in the table, holding the entry's mutex so it does not run while the
    /// entry writes the region. Only the part of the region within the sheet's used range is
    /// read, as a whole-sheet region has millions of cells. Each cell found changed is recorded
    /// and then reported, after the mutex is released.
    /// </summary>
    public class ExcelChangeChecker
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ExcelChangeChecker));

        private const int CHECK_INTERVAL_MILISECONDS = 1000;

        public delegate void OnChangeDetectedHandler(Excel.Range changedCell);

        private Excel.Range range;
        private Excel.Worksheet worksheet;
        private string name;
        private Mutex mutex;
        private Hashtable table;
        private OnChangeDetectedHandler onChangeDetected;
        private Thread checkerThread;
        private volatile bool running = false;

        public ExcelChangeChecker(Excel.Range range, string name, Mutex mutex, Hashtable table, Excel.Worksheet worksheet, OnChangeDetectedHandler onChangeDetected)
        {
            this.range = range;
            this.worksheet = worksheet;
            this.name = name;
            this.mutex = mutex;
            this.table = table;
            this.onChangeDetected = onChangeDetected;
        }

        public void Start()
        {
            running = true;
            checkerThread = new Thread(new ThreadStart(check));
            checkerThread.Name = name;
            checkerThread.IsBackground = true;
            checkerThread.Start();
        }

        /// <summary>
        /// Ends the thread after its current pass; the mutex is never left held.
        /// </summary>
        public void Abort()
        {
            running = false;
        }

        private void check()
        {
            ExcelService excelService = EditGridExcelAddin.excelService;
            while (running)
            {
                List<Excel.Range> changedCells = new List<Excel.Range>();
                mutex.WaitOne();
                try
                {
                    Excel.Range inUse = excelService.getIntersection(range, excelService.GetUsedRange(worksheet));
                    foreach (Excel.Range cell in (IEnumerable)inUse ?? new Excel.Range[0])
                    {
                        string key = ConfigEntry.getCellStateKey(Convert.ToDouble(excelService.GetCellProperty(cell, ExcelService.ROW)),
                            Convert.ToDouble(excelService.GetCellProperty(cell, ExcelService.COLUMN)));
                        string text = Convert.ToString(excelService.GetCellProperty(cell, ExcelService.TEXT));
                        string recorded = table.Contains(key) ? Convert.ToString(table[key]) : "";
                        if (!text.Equals(recorded))
                        {
                            table[key] = text;
                            changedCells.Add(cell);
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Warn(name + " failed to check the region :: " + e.Message);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }

                foreach (Excel.Range cell in changedCells)
                {
                    if (!running)
                        break;
                    try
                    {
                        onChangeDetected(cell);
                    }
                    catch (Exception e)
                    {
                        logger.Warn(name + " failed to report a change :: " + e.Message);
                    }
                }
                Thread.Sleep(CHECK_INTERVAL_MILISECONDS);
            }
        }
    }
}

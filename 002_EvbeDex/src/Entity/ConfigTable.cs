/*
 * Groups config entries by the Excel Workbook object they belong to, storing a List<ConfigEntry>
 * as each Hashtable value. addEntry creates a workbook's list on first use, appends to it and then
 * raises OnEntryAdded with that workbook. The lookup methods return a workbook's list or filter it
 * by entry type, and the sheet lookup matches book and sheet by name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using EvbeDex.Entity;

namespace EvbeDex.Entity
{
    public class ConfigTable:System.Collections.Hashtable
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ConfigTable));

        public delegate void OnEntryAddedHandler(Workbook workbook);
        /// <summary>
        /// Public delegate field that addEntry calls after every successful add, but only when
        /// something is assigned to it.
        /// </summary>
        public OnEntryAddedHandler OnEntryAdded;


        public ConfigTable():base()
        {
        }

        

        public List<ConfigEntry> getBookEntryList(Workbook workbook)
        {
            // Returns null for an unknown workbook, whereas the ByType lookups return an empty
            // list.
            if (this.ContainsKey(workbook))
                return (List<ConfigEntry>)this[workbook];
            else
                return null;
        }

        /// <summary>
        /// Every book whose Name equals bookname is searched, so entries from several keyed books
        /// with one name are all collected.
        /// </summary>
        public List<ConfigEntry> getSheetEntryListByType(String bookname, String sheetname,int type)
        {
            List<ConfigEntry> entryList = new List<ConfigEntry>();
            // addEntry stores lists under the Workbook object, so the book is found by its name.
            foreach (Workbook workbook in this.Keys)
            {
                if (!workbook.Name.Equals(bookname))
                    continue;
                List<ConfigEntry> bookEntries = (List<ConfigEntry>)this[workbook];
                
                foreach (ConfigEntry entry in bookEntries)
                {
                    // Only entries of the type are asked for their worksheet; a book entry has none.
                    if ((entry.Type == type)&&(sheetname.Equals(entry.GetWorksheet().Name)))
                        entryList.Add(entry);
                }
            }
            return entryList;
        }

        public List<ConfigEntry> getBookEntryListByType(Workbook workbook, int type)
        {
            List<ConfigEntry> entryList = new List<ConfigEntry >();
            if (this.ContainsKey(workbook))
            {
                List<ConfigEntry> bookEntries = (List<ConfigEntry>)this[workbook];
                
                foreach (ConfigEntry entry in bookEntries)
                {
                    if (entry.Type == type)
                        entryList.Add(entry);
                }
            }
            return entryList;
        }

        public void RemoveEntry(ConfigEntry entry)
        {
            if(this.ContainsKey(entry.Workbook))
            {
                List<ConfigEntry> bookEntry = (List<ConfigEntry>)this[entry.Workbook];
                // Removing the last entry leaves an empty list under the workbook; only
                // RemoveBookEntries drops the key.
                bookEntry.Remove(entry);
            }
        }

        public void RemoveBookEntries(Workbook workbook)
        {
           this.Remove(workbook);
        }

        public void addEntry(ConfigEntry entry)
        {
            // BookName must be set, yet the list is keyed by Workbook. A null Workbook makes the
            // Hashtable lookup throw ArgumentNullException.
            if ((entry != null) && (entry.BookName != null))
            {
                List<ConfigEntry> existedEntries = getBookEntryList(entry.Workbook);
                if (existedEntries != null)
                    existedEntries.Add(entry);
                else
                {
                    existedEntries = new List<ConfigEntry>();
                    existedEntries.Add(entry);
                    this[entry.Workbook] = existedEntries;
                }
                if (OnEntryAdded != null)
                    OnEntryAdded(entry.Workbook);
            }
            else
                throw new System.Exception("There is not enough info to add the entry to the config table");
        }
    }
}

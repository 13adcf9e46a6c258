using EvbeDex.RenleTec;

namespace EvbeDex.Entity
{
    /// <summary>
    /// A worksheet linked to a sheet of an online spreadsheet, to which it is published.
    /// </summary>
    public class LinkedSheetEntry : ConfigEntry
    {
        public LinkedSheetEntry(EditGridSession egSession) : base(egSession)
        {
            Type = LINKED_SHEET;
            ReadOnly = false;
        }
    }
}

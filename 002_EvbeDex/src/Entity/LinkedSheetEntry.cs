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

        /// <summary>
        /// A linkage loads nothing: enabling it clears the flag on its Config row, and the publish
        /// dialog checks the online sheet when it lists the linkage.
        /// </summary>
        public override bool EnableEntry()
        {
            if (Disabled)
            {
                Disabled = false;
                Remarks = "";
                excelService.UpdateConfig(configSheet, this);
            }
            return true;
        }

        /// <summary>
        /// Nothing is loaded from the service for a linkage, so it reports itself initialised.
        /// </summary>
        public override void InitRegion(OnInitCompleted onComplete, Request.onFailureHandler onFailure, int passingIndex)
        {
            onComplete(passingIndex);
        }
    }
}

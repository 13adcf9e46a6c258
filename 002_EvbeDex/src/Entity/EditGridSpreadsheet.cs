/*
 * Names the grid server's sub-command codes from Constants under entity-level names, plus two
 * range clear types.
 */
using EvbeDex.RenleTec;

namespace EvbeDex.Entity
{
    /// <summary>
    /// Sub-command types and range clear types of the grid server.
    /// </summary>
    public class EditGridSpreadsheet
    {
        public const int EG_TYPE_CELL_VALUE = Constants.UpdateCell;
        public const int EG_TYPE_CELL_SIZE = Constants.ResizeCell;
        public const int EG_TYPE_STYLE = Constants.ChgAttr;
        public const int EG_TYPE_CLEAR_RANGE = Constants.ClearRange;
        public const int EG_TYPE_DEL_ROW = Constants.DelRow;
        public const int EG_TYPE_DEL_COL = Constants.DelCol;

        /// <summary>
        /// The two clear types are plain numbers, not taken from Constants; one clears content
        /// only, the other content and style.
        /// </summary>
        public const int EG_RANGE_CLEAR_TYPE_CONTENT_ONLY = 1;
        public const int EG_RANGE_CLEAR_TYPE_CONTENT_STYLE = 7;
    }
}

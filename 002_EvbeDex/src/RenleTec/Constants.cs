/*
 * Shared integer and string codes used across the add-in: the workbook-list selector, permission
 * labels, worksheet action codes, config sheet column positions, grid sub-command types, and
 * alignment and border codes. Several names are defined as other constants, so each alias always
 * holds the same compile-time value as its source.
 */
using log4net;

namespace EvbeDex.RenleTec
{
    public class Constants
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(Constants));

        /// <summary>
        /// EditGridSession.GetUserWorkbooks tests only for ALL_WORKBOOK. Any other value, not just
        /// PUBLIC_WORKBOOK, makes it list the public spreadsheets of the given organisation and
        /// user.
        /// </summary>
        public const int ALL_WORKBOOK = 1;
        public const int PUBLIC_WORKBOOK = 2;

        public const string PRIVATE = "Private";
        public const string READ_ONLY = "Read Only";
        public const string READ_WRITE = "Read and Write";
        public const string PROTECTED_READ_ONLY = "Protected Read Only";
        public const string PROTECTED_READ_WRITE = "Proected Read and Write";
        public const string READ_PROTECTED_WRITE = "Read and Protected Write";

        /// <summary>
        /// Codes 1 to 5 are reused by the InsertCol to SetValue aliases below, so changing one of
        /// these changes its alias as well.
        /// </summary>
        public const int UNKNOWN_ACTION = 0;
        public const int INSERT_COLUMN = 1;
        public const int DELETE_COLUMN = 2;
        public const int INSERT_ROW = 3;
        public const int DELETE_ROW = 4;
        public const int DATA_CHANGE = 5;

        // What ExcelUtils.CheckActionMadeOnWorksheet found the user did to an opened sheet.
        public const int InsertCol = INSERT_COLUMN;
        public const int DeleteCol = DELETE_COLUMN;
        public const int InsertRow = INSERT_ROW;
        public const int DeleteRow = DELETE_ROW;
        public const int SetValue = DATA_CHANGE;

        /// <summary>
        /// An alias of Entity.ConfigEntry.OPENED_WORKSHEET. Being const, the value is fixed
        /// wherever this name is compiled in.
        /// </summary>
        public const int EntryType_OpenService = Entity.ConfigEntry.OPENED_WORKSHEET;

        // Config sheet columns of an entry's row: the current (top-left) and right-most
        // (bottom-right) cell's row and column, as written by ExcelService.AddEntryOnConfigSheet.
        public const int PropCol_CurrentRow = 2;
        public const int PropCol_CurrentColumn = 3;
        public const int PropCol_RightMostRow = 4;
        public const int PropCol_RightMostColumn = 5;

        // ExcelService cell fields.
        public const int PropCol_Value = ExcelService.VALUE2;
        /// <summary>
        /// These copy ExcelService's field codes at compile time, so both names must stay constants
        /// for the aliases to compile.
        /// </summary>
        public const int PropCol_Reference = ExcelService.FORMULA;
        public const int PropRow = ExcelService.ROW;
        public const int PropCol = ExcelService.COLUMN;

        // Types of the grid server's sub-commands.
        public const int UpdateCell = 2;
        public const int ResizeCell = 3;
        public const int ChgAttr = 5;
        public const int ClearRange = 6;
        public const int DelRow = 7;
        public const int DelCol = 8;
        public const int UpdateLayout = 9;

        /// <summary>
        /// Alignment codes are two-character strings, not integers, so they are compared as text.
        /// </summary>
        public const string EDITGRID_ALIGNMENT_LEFT = "01";
        public const string EDITGRID_ALIGNMENT_CENTER = "10";
        public const string EDITGRID_ALIGNMENT_RIGHT = "11";

        /// <summary>
        /// Border codes are listed out of numeric order, but every value is distinct, so each maps
        /// to one style.
        /// </summary>
        public const int EDITGRID_BORDER_CONTINUOUS = 1;
        public const int EDITGRID_BORDER_THICK_CONTINUOUS = 2;
        public const int EDITGRID_BORDER_VERY_THICK_CONTINUOUS = 5;
        public const int EDITGRID_BORDER_DOT = 4;
        public const int EDITGRID_BORDER_DASH_DOT = 3;
        public const int EDITGRID_BORDER_THICK_DASH = 8;
        public const int EDITGRID_BORDER_DOUBLE = 6;
        
    }
}

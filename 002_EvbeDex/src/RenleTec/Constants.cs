using log4net;

namespace EvbeDex.RenleTec
{
    public class Constants
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(Constants));

        public const int ALL_WORKBOOK = 1;
        public const int PUBLIC_WORKBOOK = 2;

        public const string PRIVATE = "Private";
        public const string READ_ONLY = "Read Only";
        public const string READ_WRITE = "Read and Write";
        public const string PROTECTED_READ_ONLY = "Protected Read Only";
        public const string PROTECTED_READ_WRITE = "Proected Read and Write";
        public const string READ_PROTECTED_WRITE = "Read and Protected Write";

        public const int UNKNOWN_ACTION = 0;
        public const int INSERT_COLUMN = 1;
        public const int DELETE_COLUMN = 2;
        public const int INSERT_ROW = 3;
        public const int DELETE_ROW = 4;
        public const int DATA_CHANGE = 5;

        public const string EDITGRID_ALIGNMENT_LEFT = "01";
        public const string EDITGRID_ALIGNMENT_CENTER = "10";
        public const string EDITGRID_ALIGNMENT_RIGHT = "11";

        public const int EDITGRID_BORDER_CONTINUOUS = 1;
        public const int EDITGRID_BORDER_THICK_CONTINUOUS = 2;
        public const int EDITGRID_BORDER_VERY_THICK_CONTINUOUS = 5;
        public const int EDITGRID_BORDER_DOT = 4;
        public const int EDITGRID_BORDER_DASH_DOT = 3;
        public const int EDITGRID_BORDER_THICK_DASH = 8;
        public const int EDITGRID_BORDER_DOUBLE = 6;
        
    }
}

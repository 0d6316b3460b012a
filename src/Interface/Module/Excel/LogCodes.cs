/*
 * Numeric codes passed with the kernel log calls. Exceptions use the 500000 range and warnings the
 * 501000 range, each numbered in sequence.
 */
namespace CYVIVEX.Interface.Module.Excel
{
    /// <summary>
    /// Log codes
    /// </summary>
    public class LogCodes
    {
        public const int EXC_EXCEL_FILE_NOT_FOUND = 500000;
        public const int EXC_READ_CELL_VALUE_FAILED = 500001;
        public const int EXC_CONVERTION_FAILED = 500002;
        
        /// <summary>
        /// The converter continues after logging any of these warnings.
        /// </summary>
        public const int WRN_COLUMN_DEFINITIONS_NULL = 501000;
        public const int WRN_INVALID_NUMERIC_CELL_FORMAT = 501001;
        public const int WRN_INVALID_DATETIME_CELL_FORMAT = 501002;
        public const int WRN_INVALID_COLUMN_NAME = 501003;
        public const int WRN_WRITE_VALUE_FAILED = 501004;
    }
}

/*
 * Holds the settings for one column when exporting or importing: its name, format, how it is
 * written and read, whether to skip it, and a starting value.
 */
namespace CYVIVEX.Interface.Module.Excel
{
    /// <summary>
    /// To Export a Column
    /// </summary>
    public class ColumnDefinition
    {
        public string Name { get; set; }

        public string Format { get; set; }

        public ExportType WriteType { get; set; }

        public ImportType ReadType { get; set; }

        public bool Ignore { get; set; }

        public object InitialValue { get; set; }
    }
}

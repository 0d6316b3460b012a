/*
 * ImportType selects how a cell is read; ExportType selects the JSON value type it becomes.
 */
namespace CYVIVEX.Interface.Module.Excel
{
    public enum ExportType
    {
        TypeString,
        TypeInt,
        TypeDouble,
    }
    public enum ImportType
    {
        Text,
        Numeric,
        DateTime
    }
}

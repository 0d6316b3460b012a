/*
 * Reads one worksheet of an Excel workbook with Syncfusion XlsIO and turns each data row into a
 * JSON object keyed by the header text in row 1. The constructor checks that the file exists.
 * SetColumnDefinition optionally supplies per-column read and write types, formats and initial
 * values, and it must be called before Convert to take effect. Convert picks the sheet and
 * collects the usable header columns. For each row from 2 onward it passes every cell through
 * JsonValue, which uses ReadCellValue and ConvertToExportValue when a definition exists. Initial
 * values then fill keys the row left out, and the records are wrapped with the file path and sheet
 * name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CYVIVEX.Kernel;

namespace CYVIVEX.Interface.Module.Excel
{
    public class ExcelToJsonConverter
    {
        private FileInfo m_excelFile = null;

        private string m_workSheetName;
        /// <summary>
        /// Keyed by ColumnDefinition.Name, which must match the header text exactly (ordinal,
        /// case-sensitive) for a definition to apply; null until SetColumnDefinition gets a
        /// non-null array.
        /// </summary>
        private Dictionary<string, ColumnDefinition> m_columnDefinitions;
        private ExcelVersion m_excelVersion;

        /// <summary>
        /// Row 1 holds the headers, so data starts at row 2; XlsIO rows and columns are 1-based.
        /// </summary>
        private const int START_ROW = 2;

        public ExcelToJsonConverter(FileInfo excelFile, string workSheetName = null, ExcelVersion excelVersion = ExcelVersion.Excel2016) 
        {
            // A missing file is logged and the same exception is thrown, so no instance exists
            // without an existing file.
            if (!excelFile.Exists)
            {
                // log
                Exception exc = new Exception("Excel file not found: " + excelFile.FullName);
                CYVIVEXKernel.LogException(LogCodes.EXC_EXCEL_FILE_NOT_FOUND, this, exc);
                throw exc;
            }

            this.m_excelFile = excelFile;
            this.m_workSheetName = workSheetName;
            this.m_excelVersion = excelVersion;
        }

        public void SetColumnDefinition(ColumnDefinition[] columns)
        {
            if (columns == null)
            {
                // A null array leaves any earlier definitions in place.
                CYVIVEXKernel.LogWarning(MethodBase.GetCurrentMethod(), LogCodes.WRN_COLUMN_DEFINITIONS_NULL, this, "Column definitions cannot be null");
                return;
            }

            // Replaces earlier definitions entirely; a later entry with the same Name overwrites
            // an earlier one.
            m_columnDefinitions = new Dictionary<string, ColumnDefinition>();
            foreach (ColumnDefinition colDef in columns)
            {
                m_columnDefinitions[colDef.Name] = colDef;
            }
        }

        public JObject Convert()
        {
            try
            {
                using (var fileStream = new FileStream(this.m_excelFile.FullName, FileMode.Open, FileAccess.Read))
                using (var excelEngine = new ExcelEngine())
                {
                    // The default version is set before the workbook is opened.
                    excelEngine.Excel.DefaultVersion = m_excelVersion;
                    var workbook = excelEngine.Excel.Workbooks.Open(fileStream);

                    // If no sheet matches the name, this block is skipped and Convert returns null
                    // instead of throwing.
                    if (TryGetWorksheet(workbook, m_workSheetName,out IWorksheet worksheet))
                    {
                        JArray jsonRecords = new JArray();

                        var columns = GetValidColumns(worksheet);

                        if (columns != null && columns.Count > 0)
                        {
                            // A row is kept only if some cell has both a value and non-empty
                            // display text; initial values alone never make an empty row count.
                            for (int row = START_ROW; row <= worksheet.Rows.Length; row++)
                            {
                                var recordJObject = new JObject();
                                if (RowContainsContent(worksheet, row, columns))
                                {
                                    foreach (KeyValuePair<int, string> colKey in columns)
                                    {
                                        // The result is ignored: with no definition,
                                        // columnDefinition stays null and JsonValue exports the
                                        // display text.
                                        TryGetColumnDefinition(colKey.Value, out ColumnDefinition columnDefinition);

                                        // read cell
                                        var cell = worksheet[row, colKey.Key];

                                        // convert cell to json value
                                        var jsonValue = JsonValue(cell, columnDefinition);

                                        // add value
                                        if(jsonValue != null)
                                        {
                                            recordJObject[colKey.Value] = JToken.FromObject(jsonValue);
                                        }
                                    }

                                    // Runs after all cells, so it only fills keys still missing.
                                    // It may add keys for definitions that match no header, and it
                                    // writes InitialValue unconverted, unlike the empty-cell path
                                    // in JsonValue.
                                    AddInitialValues(recordJObject);

                                    // A row with content can still end empty if every value failed
                                    // to read or convert.
                                    if (recordJObject.Count > 0)
                                    {
                                        jsonRecords.Add(recordJObject);
                                    }
                                }
                            }
                        }

                        // The result has the shape {"ExcelFilePath": ..., "Worksheet": ...,
                        // "Data": [records]}; Data is an empty array when there are no usable
                        // columns or rows.
                        var header = new JObject();
                        header["ExcelFilePath"] = this.m_excelFile.FullName;
                        header["Worksheet"] = worksheet.Name;
                        header["Data"] = jsonRecords;

                        return header;

                    }
                }
                // Reached only when TryGetWorksheet fails.
                return null;
            }
            catch (Exception ex)
            {
                // Logs the error, then rethrows with the original stack trace.
                CYVIVEXKernel.LogException(LogCodes.EXC_CONVERTION_FAILED, this, ex);
                throw;
            }
        }

        /// <summary>
        /// A null or empty name selects the first sheet, and a given name is matched
        /// case-insensitively. Returns false for a null or sheet-less workbook or when no name
        /// matches.
        /// </summary>
        private bool TryGetWorksheet(IWorkbook workbook, string worksheetName, out IWorksheet worksheet) 
        {
            worksheet = null;

            if(workbook != null && workbook.Worksheets.Count > 0) 
            {
                if (!String.IsNullOrEmpty(worksheetName))
                {
                    foreach (var sheet in workbook.Worksheets)
                    {
                        if (sheet.Name.Equals(worksheetName, StringComparison.OrdinalIgnoreCase))
                        {
                            worksheet = sheet;
                            return true;
                        }
                    }
                } 
                else
                {
                    // first sheet
                    worksheet = workbook.Worksheets[0];
                    return true;
                }
            }

            return false;
        }

        private Dictionary<int, string> GetValidColumns(IWorksheet worksheet)
        {
            var columns = new Dictionary<int, string>();

            for (int col = 1; col <= worksheet.Columns.Length; col++)
            {
                // The header text becomes the JSON property name of this column.
                var headerValue = worksheet[1, col].Value.ToString();
                
                // Excluding columns that have a numeric column name
                if (!int.TryParse(headerValue, out _))
                {
                    columns.Add(col, headerValue);
                }
                else
                {
                    CYVIVEXKernel.LogWarning(MethodBase.GetCurrentMethod(), LogCodes.WRN_INVALID_COLUMN_NAME, this, $"Invalid column name (numeric) '{headerValue}' in row 1, column {col}.");
                }
            }

            return columns;
        }

        private bool RowContainsContent(IWorksheet worksheet, int row, Dictionary<int, string> columns)
        {
            foreach (int col in columns.Keys)
            {
                // A null definition makes JsonValue return the display text for any non-empty cell
                // and null otherwise.
                var value = JsonValue(worksheet[row, col], null);
                if (value != null)
                {
                    return true;
                }
            }
            return false;
        }

        private void AddInitialValues(JObject recordJObject)
        {
            if (m_columnDefinitions != null)
            {
                foreach (var columnDefinition in m_columnDefinitions.Values)
                {
                    // The indexer returns null for an absent key, so a value read from the row is
                    // never overwritten.
                    if (columnDefinition.InitialValue != null && recordJObject[columnDefinition.Name] == null)
                    {
                        recordJObject[columnDefinition.Name] = JToken.FromObject(columnDefinition.InitialValue);
                    }
                }
            }
        }

        /// <summary>
        /// Called only with a non-null definition. Text returns the formatted display string.
        /// Numeric needs Value2 to be a double and DateTime needs a DateTime. Otherwise a warning
        /// is logged and null is returned.
        /// </summary>
        private object ReadCellValue(IRange cell, ColumnDefinition columnDefinition)
        {
            if(cell != null)
            {
                try
                {
                    switch (columnDefinition.ReadType)
                    {
                        case ImportType.Text:
                            return cell.DisplayText;
                        case ImportType.Numeric:
                            if (cell.Value2 is double doubleValue)
                            {
                                return doubleValue;
                            }
                            CYVIVEXKernel.LogWarning(MethodBase.GetCurrentMethod(), LogCodes.WRN_INVALID_NUMERIC_CELL_FORMAT, this, $"Invalid numeric format in row {cell.Row}, column {cell.Column}: {cell.Text}");
                            break;
                        case ImportType.DateTime:
                            if (cell.Value2 is DateTime dateTimeValue)
                            {
                                return dateTimeValue;
                            }
                            CYVIVEXKernel.LogWarning(MethodBase.GetCurrentMethod(), LogCodes.WRN_INVALID_DATETIME_CELL_FORMAT, this, $"Invalid date format in row {cell.Row}, column {cell.Column}: {cell.Text}");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A read exception is logged and swallowed, and the cell yields null.
                    CYVIVEXKernel.LogException(LogCodes.EXC_READ_CELL_VALUE_FAILED, this, ex);
                }
            }

            return null;
        }
        /// <summary>
        /// Maps a read value, or an initial value, to the definition's WriteType; unmatched
        /// combinations return null without a warning.
        /// </summary>
        private object ConvertToExportValue(object cellValue, ColumnDefinition columnDefinition)
        {
            try
            {
                if (columnDefinition == null)
                {
                    // Without a definition the value passes through unchanged.
                    return cellValue;
                }

                switch (columnDefinition.WriteType)
                {
                    case ExportType.TypeString:
                        // For example, a double 3.14159 with Format "F2" gives "3.14"; the null
                        // provider means the current culture picks the decimal separator.
                        if (!String.IsNullOrEmpty(columnDefinition.Format) && cellValue is IFormattable formattable)
                        {
                            return formattable.ToString(columnDefinition.Format, null);
                        }
                        // DateTime is IFormattable, so this line is reached only with an empty
                        // Format, which gives the general date pattern.
                        if (cellValue is DateTime dt)
                        {
                            return dt.ToString(columnDefinition.Format);
                        }
                        // Any other value uses its own ToString; null stays null.
                        return (cellValue?.ToString());

                    case ExportType.TypeInt:
                        if (cellValue is double d)
                        {
                            // The cast truncates toward zero, so 3.7 gives 3 and -3.7 gives -3. A
                            // string, such as a Text-read value, gives null.
                            return (int)d;
                        }
                        break;
                    case ExportType.TypeDouble:
                        if (cellValue is double)
                        {
                            return cellValue;
                        }
                        if (cellValue is DateTime dateTime)
                        {
                            // Gives the OLE Automation serial; 2000-01-01 midnight becomes
                            // 36526.0.
                            return dateTime.ToOADate();
                        }
                        break;
                }
            }
            catch (Exception)
            {
                // Catches failures such as an invalid format string, and returns null after the
                // warning.
                CYVIVEXKernel.LogWarning(MethodBase.GetCurrentMethod(), LogCodes.WRN_WRITE_VALUE_FAILED, this, $"Could not write value {cellValue} into json (columnDefinition {columnDefinition})");
            }

            return null;
        }

        private bool TryGetColumnDefinition(string key, out ColumnDefinition columnDefinition)
        {
            columnDefinition = null;
            // False when no definitions are set or none matches the key; columnDefinition is then
            // null.
            return m_columnDefinitions != null && m_columnDefinitions.TryGetValue(key, out columnDefinition);
        }

        /// <summary>
        /// Returns the cell content as a simple object (string or number) that can be represented in JSON
        /// </summary>
        /// <param name="cell">The cell to read</param>
        private object JsonValue(IRange cell, ColumnDefinition columnDefinition)
        {
            if (cell != null)
            {
                // A cell counts as empty when it has no value or shows no text. It then takes the
                // definition's initial value converted to the write type, or null.
                if (cell.Value == null || string.IsNullOrEmpty(cell.DisplayText))
                {
                    if (columnDefinition != null && columnDefinition.InitialValue != null)
                    {
                        return ConvertToExportValue(columnDefinition.InitialValue, columnDefinition);
                    }
                }
                else
                {
                    if (columnDefinition != null)
                    {
                        var readValue = ReadCellValue(cell, columnDefinition);

                        // A failed read yields null; the initial value is not used as a fallback
                        // for non-empty cells.
                        if (readValue != null)
                        {
                            return ConvertToExportValue(readValue, columnDefinition);
                        }
                    }
                    else
                    {
                        // no column definition is defined, so we export the string value
                        return cell.DisplayText;
                    }
                }
            }

            return null;
        }

    }


}

/*
 * Checks ExcelToJsonConverter against a two-sheet workbook built for each test. It covers the
 * JObject it returns (ExcelFilePath, Worksheet and a Data array with one object per non-blank
 * row), how ColumnDefinition changes reading, writing and defaults, and how the sheet is chosen.
 * Convert is the shared path: it builds a converter for "Orders", applies definitions, then
 * returns only Data.
 */
using System;
using System.IO;

using ClosedXML.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYVIVEX.Interface.Module.Excel;
using Xunit;

namespace CYVIVEX.Interface.Module.Excel.Tests
{
    public class ConverterTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly string path;

        /// <summary>
        /// "Summary" comes first; "Orders" has names in row 1, a column headed 2024, an empty cell
        /// and a blank row. Whole numbers and set date formats keep what cells show free of culture.
        /// </summary>
        public ConverterTests()
        {
            path = Path.Combine(folder, "orders.xlsx");
            using (XLWorkbook book = new XLWorkbook())
            {
                book.AddWorksheet("Summary").Cell("A1").Value = "Total";
                IXLWorksheet sheet = book.AddWorksheet("Orders");
                // Passing true to InsertData lays each array out across a row, so the headers fill
                // A1:E1 and the numeric header lands in D1.
                sheet.Cell("A1").InsertData(new object[] { "Name", "Amount", "Date", 2024, "Note" }, true);
                // This row has four values, so E2 (Note) is empty and "x" sits under the numeric
                // header. Row 3 stays blank.
                sheet.Cell("A2").InsertData(new object[] { "Apple", 2.9, new DateTime(2026, 1, 2), "x" }, true);
                sheet.Cell("A4").InsertData(new object[] { "Pear", 3, new DateTime(2026, 3, 4), null, "late" }, true);
                sheet.Column(3).Style.NumberFormat.Format = "yyyy-mm-dd";
                book.SaveAs(path);
            }
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private JToken Convert(params ColumnDefinition[] definitions)
        {
            ExcelToJsonConverter converter = new ExcelToJsonConverter(new FileInfo(path), "Orders");
            converter.SetColumnDefinition(definitions);
            return converter.Convert()["Data"];
        }

        [Fact]
        public void Convert_GivesTheNamedColumnsOfEachRowAsShown()
        {
            JObject json = new ExcelToJsonConverter(new FileInfo(path), "Orders").Convert();

            Assert.Equal(path, (string)json["ExcelFilePath"]);
            Assert.Equal("Orders", (string)json["Worksheet"]);
            // The expected Data drops "x" because its header is not text, skips blank row 3 and
            // leaves out empty cells. The Replace keeps 2.9 in the current culture's format,
            // matching what the cell shows.
            Assert.Equal(@"[{""Name"":""Apple"",""Amount"":""2.9"",""Date"":""2026-01-02""},{""Name"":""Pear"",""Amount"":""3"",""Date"":""2026-03-04"",""Note"":""late""}]"
                .Replace("2.9", 2.9.ToString()), json["Data"].ToString(Formatting.None));
        }

        /// <summary>
        /// Row 0 is Apple (2.9). Format "000" gives "003", so the value is rounded. TypeInt gives
        /// 2, so it is truncated. A read type that does not fit the cell leaves the key out.
        /// </summary>
        [Theory]
        [InlineData("Name", ImportType.Text, ExportType.TypeString, null, "\"Apple\"")]
        [InlineData("Amount", ImportType.Numeric, ExportType.TypeString, "000", "\"003\"")]
        [InlineData("Amount", ImportType.Numeric, ExportType.TypeInt, null, "2")]
        [InlineData("Date", ImportType.DateTime, ExportType.TypeDouble, null, "46024.0")]
        [InlineData("Name", ImportType.Numeric, ExportType.TypeString, null, null)]
        [InlineData("Amount", ImportType.DateTime, ExportType.TypeDouble, null, null)]
        public void Convert_ReadsAndWritesEachColumnByItsDefinition(string column, ImportType read, ExportType write, string format, string expected)
        {
            JToken data = Convert(new ColumnDefinition { Name = column, ReadType = read, WriteType = write, Format = format });

            // The ?. lets a missing key compare as null.
            Assert.Equal(expected, data[0][column]?.ToString(Formatting.None));
        }

        [Fact]
        public void Convert_FillsInitialValuesForEmptyCellsAndMissingColumnsButAddsNoRow()
        {
            JToken data = Convert(new ColumnDefinition { Name = "Note", InitialValue = "none" }, new ColumnDefinition { Name = "Source", InitialValue = "sheet" });

            // Two rows remain, so the blank row 3 is not filled out with initial values into a
            // third object.
            Assert.Equal(2, ((JArray)data).Count);
            Assert.Equal(new[] { "none", "late" }, new[] { (string)data[0]["Note"], (string)data[1]["Note"] });
            Assert.Equal(new[] { "sheet", "sheet" }, new[] { (string)data[0]["Source"], (string)data[1]["Source"] });
        }

        [Theory]
        [InlineData("oRdErS", "Orders")]
        [InlineData(null, "Summary")]
        [InlineData("Missing", null)]
        public void Convert_PicksTheSheetByNameInAnyCaseElseTheFirst(string requested, string expected)
        {
            JObject json = new ExcelToJsonConverter(new FileInfo(path), requested).Convert();

            Assert.Equal(expected, (string)json?["Worksheet"]);
        }

        [Fact]
        public void Constructor_RefusesAMissingFile()
        {
            // Assert.Throws requires exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => new ExcelToJsonConverter(new FileInfo(Path.Combine(folder, "missing.xlsx"))));
        }

        [Fact]
        public void SetColumnDefinition_Null_KeepsTheEarlierDefinitions()
        {
            ExcelToJsonConverter converter = new ExcelToJsonConverter(new FileInfo(path), "Orders");
            converter.SetColumnDefinition(new[] { new ColumnDefinition { Name = "Amount", ReadType = ImportType.Numeric, WriteType = ExportType.TypeInt } });
            converter.SetColumnDefinition(null);

            // 2.9 read as TypeInt gives 2, proving the first definitions survived the null call.
            Assert.Equal(2, (int)converter.Convert()["Data"][0]["Amount"]);
        }
    }
}

// Stand-in for Syncfusion XlsIO and Syncfusion.Licensing, which no registry serves. It holds only the
// members that the plug-in, the example and the tests call, and hands the work on to ClosedXML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Syncfusion.XlsIO.Implementation;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        private static string licenseKey;

        /// <summary>
        /// Keeps the key. It makes no check pass or fail.
        /// </summary>
        public static void RegisterLicense(string key)
        {
            licenseKey = key;
        }
    }
}

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion
    {
        Excel2016
    }

    public interface IApplication
    {
        ExcelVersion DefaultVersion { get; set; }
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Open(string fileName);
        IWorkbook Open(Stream stream);
        IWorkbook Create();
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        string FullFileName { get; }
        void Save();
        void SaveAs(string fileName);
    }

    public interface IWorksheets : IEnumerable<IWorksheet>
    {
        int Count { get; }
        IWorksheet this[int index] { get; }
        IWorksheet Create(string name);
    }

    public interface IWorksheet
    {
        string Name { get; }
        IWorkbook Workbook { get; }

        /// <summary>
        /// The rows of the used range.
        /// </summary>
        IRange[] Rows { get; }

        /// <summary>
        /// The columns of the used range.
        /// </summary>
        IRange[] Columns { get; }

        IRange this[string address] { get; }
        IRange this[int row, int column] { get; }
    }

    public interface IRange
    {
        int Row { get; }
        int Column { get; }
        string Value { get; }

        /// <summary>
        /// The value as its type: double, DateTime, string or bool; null for an empty cell.
        /// </summary>
        object Value2 { get; }

        string Text { get; }
        string DisplayText { get; }
    }

    public class ExcelEngine : IDisposable
    {
        private readonly ApplicationImpl application = new ApplicationImpl();

        public IApplication Excel
        {
            get { return application; }
        }

        public void Dispose()
        {
            application.Close();
        }
    }
}

namespace Syncfusion.XlsIO.Implementation
{
    using Syncfusion.XlsIO;

    public class ApplicationImpl : IApplication
    {
        private readonly List<XLWorkbook> opened = new List<XLWorkbook>();

        /// <summary>
        /// Kept but read by nothing in this stub, so it has no effect on the workbooks made or
        /// saved, unlike XlsIO, where it sets the version of new workbooks.
        /// </summary>
        public ExcelVersion DefaultVersion { get; set; }

        public IWorkbooks Workbooks
        {
            get { return new WorkbooksImpl(this); }
        }

        internal IWorkbook Add(XLWorkbook book, string fullFileName)
        {
            opened.Add(book);
            return new WorkbookImpl(book, fullFileName);
        }

        internal void Close()
        {
            opened.ForEach(book => book.Dispose());
            opened.Clear();
        }
    }

    public class WorkbooksImpl : IWorkbooks
    {
        private readonly ApplicationImpl application;

        internal WorkbooksImpl(ApplicationImpl application)
        {
            this.application = application;
        }

        public IWorkbook Open(string fileName)
        {
            return application.Add(new XLWorkbook(fileName), Path.GetFullPath(fileName));
        }

        public IWorkbook Open(Stream stream)
        {
            return application.Add(new XLWorkbook(stream), (stream as FileStream)?.Name);
        }

        /// <summary>
        /// A new workbook has one worksheet, "Sheet1", and no file behind it.
        /// </summary>
        public IWorkbook Create()
        {
            XLWorkbook book = new XLWorkbook();
            book.AddWorksheet("Sheet1");
            return application.Add(book, null);
        }
    }

    public class WorkbookImpl : IWorkbook
    {
        private readonly XLWorkbook book;

        internal WorkbookImpl(XLWorkbook book, string fullFileName)
        {
            this.book = book;
            FullFileName = fullFileName;
        }

        public string FullFileName { get; private set; }

        public IWorksheets Worksheets
        {
            get { return new WorksheetsImpl(this, book); }
        }

        public void Save()
        {
            book.Save();
        }

        public void SaveAs(string fileName)
        {
            book.SaveAs(fileName);
            FullFileName = Path.GetFullPath(fileName);
        }
    }

    public class WorksheetsImpl : IWorksheets
    {
        private readonly IWorkbook workbook;
        private readonly XLWorkbook book;

        internal WorksheetsImpl(IWorkbook workbook, XLWorkbook book)
        {
            this.workbook = workbook;
            this.book = book;
        }

        public int Count
        {
            get { return book.Worksheets.Count; }
        }

        public IWorksheet this[int index]
        {
            get { return new WorksheetImpl(workbook, book.Worksheet(index + 1)); }
        }

        public IWorksheet Create(string name)
        {
            return new WorksheetImpl(workbook, book.AddWorksheet(name));
        }

        public IEnumerator<IWorksheet> GetEnumerator()
        {
            return book.Worksheets.Select(sheet => (IWorksheet)new WorksheetImpl(workbook, sheet)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class WorksheetImpl : IWorksheet
    {
        private readonly IXLWorksheet sheet;

        internal WorksheetImpl(IWorkbook workbook, IXLWorksheet sheet)
        {
            Workbook = workbook;
            this.sheet = sheet;
        }

        public string Name
        {
            get { return sheet.Name; }
        }

        public IWorkbook Workbook { get; private set; }

        public IRange[] Rows
        {
            get { return UsedRange(used => used.Rows().Select(row => row.AsRange())); }
        }

        public IRange[] Columns
        {
            get { return UsedRange(used => used.Columns().Select(column => column.AsRange())); }
        }

        public IRange this[string address]
        {
            get { return new RangeImpl(sheet.Range(address)); }
        }

        public IRange this[int row, int column]
        {
            get { return new RangeImpl(sheet.Cell(row, column).AsRange()); }
        }

        private IRange[] UsedRange(Func<IXLRange, IEnumerable<IXLRange>> parts)
        {
            IXLRange used = sheet.RangeUsed();
            return used == null ? new IRange[0] : parts(used).Select(range => (IRange)new RangeImpl(range)).ToArray();
        }
    }

    /// <summary>
    /// A range answers for its first cell.
    /// </summary>
    public class RangeImpl : IRange
    {
        private readonly IXLRange range;

        internal RangeImpl(IXLRange range)
        {
            this.range = range;
        }

        public int Row
        {
            get { return range.RangeAddress.FirstAddress.RowNumber; }
        }

        public int Column
        {
            get { return range.RangeAddress.FirstAddress.ColumnNumber; }
        }

        public string Value
        {
            get { return range.FirstCell().Value.ToString(); }
        }

        public object Value2
        {
            get
            {
                XLCellValue value = range.FirstCell().Value;
                switch (value.Type)
                {
                    case XLDataType.Blank:
                        return null;
                    case XLDataType.Boolean:
                        return value.GetBoolean();
                    case XLDataType.Number:
                        return value.GetNumber();
                    case XLDataType.DateTime:
                        return value.GetDateTime();
                    default:
                        return value.ToString();
                }
            }
        }

        public string Text
        {
            get { return range.FirstCell().GetFormattedString(); }
        }

        public string DisplayText
        {
            get { return Text; }
        }
    }
}

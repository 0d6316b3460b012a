/*
 * Runs the Excel workflow activities through WorkflowInvoker against a small workbook that
 * ClosedXML writes into a temporary folder, one folder per test. Scope and Sheet nest child
 * activities inside ExcelScope and ExcelWorksheetScope. Read wraps a callback in a WriteLine so
 * the test can pull variables out of the running workflow. Most tests bind a scope's out arguments
 * to variables declared on the outer ExcelScope, then let a later Read copy them into locals for
 * the asserts.
 */
using System;
using System.Activities;
using System.Activities.Statements;
using System.Collections.Generic;
using System.IO;

using ClosedXML.Excel;
using Syncfusion.XlsIO;
using CYVIVEX.Interface.Module.Excel;
using Xunit;

namespace CYVIVEX.Interface.Module.Excel.Tests
{
    public class ActivityTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own folder, and
        /// Dispose deletes it recursively.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A workbook whose sheet "Data" uses A1:C3.
        /// </summary>
        private string Workbook()
        {
            // Every call writes the same file name, so a second call in one test overwrites the
            // first. Only C3 is set in row 3, and that cell alone makes the used range reach
            // A1:C3.
            string path = Path.Combine(folder, "book.xlsx");
            using (XLWorkbook book = new XLWorkbook())
            {
                IXLWorksheet sheet = book.AddWorksheet("Data");
                sheet.Cell("A1").Value = "Name";
                sheet.Cell("B1").Value = "Amount";
                sheet.Cell("C1").Value = "Note";
                sheet.Cell("A2").Value = "a";
                sheet.Cell("B2").Value = 1;
                sheet.Cell("C3").Value = "c";
                book.SaveAs(path);
            }
            return path;
        }

        private static ExcelScope Scope(string path, bool create, params Activity[] children)
        {
            // Both arguments are literal values, so the same scope object can be invoked more than
            // once, as the tests below do.
            ExcelScope scope = new ExcelScope { FullPath = new InArgument<string>(path), CreateIfNotExists = new InArgument<bool>(create) };
            foreach (Activity child in children)
            {
                scope.Activities.Add(child);
            }
            return scope;
        }

        private static ExcelWorksheetScope Sheet(string name, bool create, params Activity[] children)
        {
            ExcelWorksheetScope scope = new ExcelWorksheetScope { WorksheetName = new InArgument<string>(name), CreateIfNotExists = new InArgument<bool>(create) };
            foreach (Activity child in children)
            {
                scope.Activities.Add(child);
            }
            return scope;
        }

        /// <summary>
        /// An activity that hands the test what it reads from the running workflow.
        /// </summary>
        private static WriteLine Read(Action<ActivityContext> read)
        {
            // The lambda runs when WriteLine evaluates Text, which is the moment the callback gets
            // the activity context. The returned "read" is simply what gets printed.
            return new WriteLine { Text = new InArgument<string>(context => { read(context); return "read"; }) };
        }

        [Fact]
        public void ExcelScope_OpensTheFileAndRunsItsChildrenInOrder()
        {
            string path = Workbook();
            List<string> seen = new List<string>();
            Variable<IWorkbook> workbook = new Variable<IWorkbook>();
            ExcelScope scope = Scope(path, false, Read(context => seen.Add(workbook.Get(context).FullFileName)), Read(context => seen.Add("second")));
            scope.Workbook = new OutArgument<IWorkbook>(workbook);
            scope.Variables.Add(workbook);

            Assert.True(WorkflowInvoker.Invoke(scope));
            Assert.Equal(new[] { path, "second" }, seen);

            File.Delete(path);
            // The same scope runs again after its file is deleted. With CreateIfNotExists false,
            // the test expects false.
            Assert.False(WorkflowInvoker.Invoke(scope));
        }

        [Fact]
        public void ExcelScope_RunAgainDuringARun_LeavesEachRunItsOwnEngine()
        {
            int runs = 0;
            ExcelScope scope = null;
            // On the first run the child starts a second, nested run of the same scope definition.
            // That nested run increments runs to 2 and does not recurse again, so the outer run
            // must still return true afterwards.
            scope = Scope(Workbook(), false, Read(context =>
            {
                if (++runs == 1)
                {
                    Assert.True(WorkflowInvoker.Invoke(scope));
                }
            }));

            Assert.True(WorkflowInvoker.Invoke(scope));
            Assert.Equal(2, runs);
        }

        [Theory]
        [InlineData(null, true, false)]
        [InlineData("missing.xlsx", false, false)]
        [InlineData("missing.xlsx", true, true)]
        public void ExcelScope_WithoutAnExistingFile_CreatesOnlyWhenAsked(string name, bool create, bool expected)
        {
            bool ran = false;
            // A null name becomes an empty path. With create true this still gives false and runs
            // no children, unlike the missing file name.
            string path = name == null ? "" : Path.Combine(folder, name);

            Assert.Equal(expected, WorkflowInvoker.Invoke(Scope(path, create, Read(context => ran = true))));
            Assert.Equal(expected, ran);
        }

        [Theory]
        [InlineData("Data", false, true)]
        [InlineData("data", false, false)]
        [InlineData("New", false, false)]
        [InlineData("New", true, true)]
        public void ExcelWorksheetScope_FindsTheSheetByExactNameOrCreatesIt(string name, bool create, bool expected)
        {
            string seen = null;
            // found starts as the opposite of the expected value, so the assert fails if the outer
            // Read never runs.
            bool found = !expected;
            Variable<IWorksheet> worksheet = new Variable<IWorksheet>();
            Variable<bool> result = new Variable<bool>();
            // This Read runs only inside a found sheet, so seen stays null when the lookup fails.
            // The cases show the match is case-sensitive: "data" is not found.
            ExcelWorksheetScope sheetScope = Sheet(name, create, Read(context => seen = worksheet.Get(context).Name));
            sheetScope.Worksheet = new OutArgument<IWorksheet>(worksheet);
            sheetScope.Result = new OutArgument<bool>(result);
            ExcelScope scope = Scope(Workbook(), false, sheetScope, Read(context => found = result.Get(context)));
            scope.Variables.Add(worksheet);
            scope.Variables.Add(result);

            WorkflowInvoker.Invoke(scope);
            Assert.Equal(expected, found);
            Assert.Equal(expected ? name : null, seen);
        }

        [Fact]
        public void ExcelWorksheetScope_WithoutExcelScope_GivesFalse()
        {
            Assert.False(WorkflowInvoker.Invoke(Sheet("Data", true)));
        }

        [Fact]
        public void GetExcelRows_GivesTheRowsOfTheUsedRange()
        {
            int[] rows = null;
            Variable<IRange[]> output = new Variable<IRange[]>();
            // Row numbers are one-based, so the used range A1:C3 yields 1, 2, 3.
            ExcelScope scope = Scope(Workbook(), false, Sheet("Data", false, new GetExcelRows { Rows = new OutArgument<IRange[]>(output) }, Read(context => rows = Array.ConvertAll(output.Get(context), row => row.Row))));
            scope.Variables.Add(output);

            WorkflowInvoker.Invoke(scope);
            Assert.Equal(new[] { 1, 2, 3 }, rows);
        }

        [Fact]
        public void GetExcelColumns_GivesTheColumnsOfTheUsedRange()
        {
            string[] columns = null;
            Variable<IRange[]> output = new Variable<IRange[]>();
            // The expected values are the header texts, so each column range's Value is expected
            // to be its top cell.
            ExcelScope scope = Scope(Workbook(), false, Sheet("Data", false, new GetExcelColumns { Columns = new OutArgument<IRange[]>(output) }, Read(context => columns = Array.ConvertAll(output.Get(context), column => column.Value))));
            scope.Variables.Add(output);

            WorkflowInvoker.Invoke(scope);
            Assert.Equal(new[] { "Name", "Amount", "Note" }, columns);
        }

        /// <summary>
        /// "B2:C3" expects row 2, column 2 and the value of B2 ("1"), which is the range's top-left
        /// cell. An empty address gives a null range and a false Result.
        /// </summary>
        [Theory]
        [InlineData("A1", "1 1 Name")]
        [InlineData("B2:C3", "2 2 1")]
        [InlineData("", null)]
        public void GetExcelRange_GivesTheRangeAtTheAddress(string address, string expected)
        {
            string seen = null;
            bool found = expected == null;
            Variable<IRange> output = new Variable<IRange>();
            Variable<bool> result = new Variable<bool>();
            GetExcelRange get = new GetExcelRange { RangeIndex = new InArgument<string>(address), Range = new OutArgument<IRange>(output), Result = new OutArgument<bool>(result) };
            ExcelScope scope = Scope(Workbook(), false, Sheet("Data", false, get, Read(context =>
            {
                IRange range = output.Get(context);
                seen = range == null ? null : range.Row + " " + range.Column + " " + range.Value;
                found = result.Get(context);
            })));
            scope.Variables.Add(output);
            scope.Variables.Add(result);

            WorkflowInvoker.Invoke(scope);
            Assert.Equal(expected != null, found);
            Assert.Equal(expected, seen);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(false, false)]
        [InlineData(true, false)]
        public void SaveExcel_WritesToItsPathElseToTheOpenedOrGivenFile(bool isNew, bool saveAs)
        {
            // The cases cover an existing file saved to a copy, an existing file overwritten in
            // place, and a new file created and saved where it was opened. A null FullPath on
            // SaveExcel means "save to the scope's file".
            string path = isNew ? Path.Combine(folder, "new.xlsx") : Workbook();
            string target = saveAs ? Path.Combine(folder, "copy.xlsx") : path;

            // The "Added" sheet is created in memory, so finding it on disk proves SaveExcel wrote
            // to the target.
            WorkflowInvoker.Invoke(Scope(path, true, Sheet("Added", true), new SaveExcel { FullPath = new InArgument<string>(saveAs ? target : null) }));
            using (XLWorkbook book = new XLWorkbook(target))
            {
                Assert.True(book.Worksheets.Contains("Added"));
            }
        }

        public static TheoryData<Activity<bool>, string> MisplacedActivities()
        {
            return new TheoryData<Activity<bool>, string>
            {
                { Scope("book.xlsx", false, new GetExcelRows()), "GetExcelRows has to be embedded into an Excel worksheet scope activity" },
                { Scope("book.xlsx", false, new GetExcelColumns()), "GetExcelColumns has to be embedded into an Excel worksheet scope activity" },
                { Scope("book.xlsx", false, new GetExcelRange { RangeIndex = new InArgument<string>("A1") }), "GetExcelRange has to be embedded into an Excel worksheet scope activity" },
                { Scope("book.xlsx", false, Sheet("Data", false, new GetExcelRange())), "Property 'RangeIndex' of GetExcelRange activity cannot be null or empty" },
                { Sheet("Data", false, new SaveExcel()), "SaveExcel has to be embedded into an Excel scope activity" },
            };
        }

        [Theory]
        [MemberData(nameof(MisplacedActivities))]
        public void Validation_RefusesTheWorkflowBeforeItRuns(Activity<bool> workflow, string message)
        {
            InvalidWorkflowException exception = Assert.Throws<InvalidWorkflowException>(() => WorkflowInvoker.Invoke(workflow));
            Assert.Contains(message, exception.Message);
        }

        [Fact]
        public void AChildThatThrows_AbortsTheRunningActivitiesAndReachesTheCaller()
        {
            ExcelScope scope = Scope(Workbook(), false, Sheet("Data", false, Read(context => throw new InvalidOperationException("broken child"))));
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Console.Out is process-wide, so the previous writer is restored in finally.
            // Otherwise later WriteLine output would keep landing in this StringWriter.
            Console.SetOut(output);
            try
            {
                Assert.Equal("broken child", Assert.Throws<InvalidOperationException>(() => WorkflowInvoker.Invoke(scope)).Message);
            }
            finally
            {
                Console.SetOut(console);
            }
            // The abort reason is expected on the console, while the child's own exception still
            // reaches the caller unchanged.
            Assert.Contains("Abort Reason: broken child", output.ToString());
        }
    }
}

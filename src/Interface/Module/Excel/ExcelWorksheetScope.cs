/*
 * Workflow activity that, inside an ExcelScope, finds a worksheet by name in the enclosing
 * workbook, or creates it when asked, and runs its child activities in order with that sheet
 * available. Execute reads the ExcelWorkbookProperty that the outer scope placed on the context.
 * It then registers an ExcelWorksheetProperty, which nested activities such as GetExcelRange look
 * up, and also returns the sheet through the Worksheet out argument. Children are chained through
 * OnChildCompleted using the current index variable. The boolean result is false when there is no
 * enclosing workbook, no name, or no sheet.
 */
using System;
using System.Activities;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Resources;
using System.Collections.ObjectModel;
using System.Linq;

using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;

using CYVIVEX.Kernel;
using CYVIVEX.Injection;
using CYVIVEX.Data;
using CYVIVEX.WorkflowBase;
using CYVIVEX.Interface.Module.Excel.Designers;


namespace CYVIVEX.Interface.Module.Excel
{
    [Designer(typeof(CYVIVEXExcelScopeDesigner))]
    [CYVIVEX.WorkflowBase.Attributes.Category("CYVIVEX Excel Interop")]
    [Export(typeof(ICyvivexPlugin))]
    [ExportMetadata("ID", "C5B52D02-C452-4AA4-AC3C-3BA64E9AE605")]
    [ExportMetadata("Type", typeof(ExcelWorksheetScope))]
    [ExportMetadata("Name", "CreateExcelWorksheetScope")]
    [ExportMetadata("Description", "WF Activity: Create Excel Worksheet Scope")]
    [ExportMetadata("Version", 1)]
    [ExportMetadata("Company", "Fentalin GmbH")]
    public class ExcelWorksheetScope : CYVIVEXNativeActivity<bool>, ICyvivexPlugin
    {
        #region Internal Data
        protected ExcelWorkbookProperty _workbookProp;
        #endregion

        #region Public Properties
        [Browsable(false)]
        public Activity Body { get; set; }

        [Browsable(false)]
        public Collection<Activity> Activities { get; set; }

        [Browsable(false)]
        public Collection<Variable> Variables { get; set; }

        public InArgument<string> WorksheetName { get; set; }

        public InArgument<bool> CreateIfNotExists { get; set; }

        public OutArgument<IWorksheet> Worksheet { get; set; }
        #endregion

        #region Private Properties
        /// <summary>
        /// Index of the running child, kept per workflow run; OnChildCompleted adds one to it to
        /// choose the next child.
        /// </summary>
        private Variable<int> current = new Variable<int> { Default = 0 };
        #endregion

        #region Constructor
        public ExcelWorksheetScope()
        {
            Activities = new Collection<Activity>();
            Variables = new Collection<Variable>();
        }
        #endregion

        #region Internal Functions
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.SetChildrenCollection(this.Activities);
            metadata.AddImplementationVariable(this.current);
            base.CacheMetadata(metadata);
        }

        protected override void Execute(NativeActivityContext context)
        {
            // Get worksheet...
            bool result = false;
            bool isNew = false;

            // Find returns the nearest property of this name from an enclosing scope, or null when
            // the activity runs outside any ExcelScope; in that case no child runs and the result
            // is false.
            ExcelWorkbookProperty workbookProp = context.Properties.Find(ExcelWorkbookProperty.Name) as ExcelWorkbookProperty;
            _workbookProp = workbookProp;
            if (workbookProp != null)
            {
                IWorkbook workbook = workbookProp.Workbook;

                // Try to get worksheet...
                string name = WorksheetName.Get(context);
                if (!string.IsNullOrEmpty(name))
                {
                    // The name match uses string.Equals, which is case-sensitive: with a sheet
                    // named Sheet1, asking for sheet1 finds nothing and falls through to the
                    // create check.
                    IWorksheet worksheet = workbook.Worksheets.Where(a => a.Name.Equals(name)).FirstOrDefault();
                    if (worksheet == null && CreateIfNotExists.Get(context))
                    {
                        // Reached only when no sheet has the name and CreateIfNotExists is true;
                        // otherwise worksheet stays null and the result stays false.
                        worksheet = workbook.Worksheets.Create(name);
                        isNew = true;
                    }

                    if (worksheet != null)
                    {
                        result = true;

                        // Push worksheet onto context stack, allowing inner activities to use the worksheet...
                        context.Properties.Add(ExcelWorksheetProperty.Name, new ExcelWorksheetProperty(worksheet, isNew));

                        // Also save the workflow instance data persistently for the worksheet to be accessible within child activities...
                        Worksheet.Set(context, worksheet);

                        if (Activities.Count > 0)
                        {
                            // Only the first child starts here; the rest follow from
                            // OnChildCompleted.
                            context.ScheduleActivity(Activities[0], OnChildCompleted);
                        }
                    }
                }
            }

            Result.Set(context, result);
        }

        protected virtual void OnChildCompleted(NativeActivityContext context, ActivityInstance completed)
        {
            // With two children: after child 0 completes, next is 1 and it is scheduled; after
            // child 1, next is 2, equal to the count, so nothing more is scheduled and the scope
            // completes.
            int next = this.current.Get(context) + 1;

            if (next < this.Activities.Count)
            {
                context.ScheduleActivity(this.Activities[next], this.OnChildCompleted);
                this.current.Set(context, next);
            }
        }

        private void OnComplete(NativeActivityContext context, ActivityInstance completedInstance)
        {
        }

        #region WF 4 Sample Code
        protected override void Cancel(NativeActivityContext context)
        {
            System.Console.WriteLine("Cancel");
            // Children are cancelled only when the context reports a pending cancellation request;
            // the messages go to the console.
            if (context.IsCancellationRequested)
            {
                System.Console.WriteLine("IsCancellationRequested");
                context.CancelChildren();
            }
        }

        protected override void Abort(NativeActivityAbortContext context)
        {
            base.Abort(context);
            // The base abort handling runs first, then the reason is written to the console.
            System.Console.WriteLine("Abort Reason: {0}", context.Reason.Message);
        }
        #endregion
        #endregion
    }
}

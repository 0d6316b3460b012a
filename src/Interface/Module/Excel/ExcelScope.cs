/*
 * Workflow activity that opens or creates an Excel workbook through a Syncfusion XlsIO engine and
 * runs its child activities one after another inside it. Execute builds the engine and keeps it in
 * a per-run workflow variable. It then publishes the workbook in two ways: as an
 * ExcelWorkbookProperty on the execution context, where nested activities look it up, and through
 * the Workbook out argument. Children are chained through OnChildCompleted using the current index
 * variable. The engine is disposed after the last child finishes, or at once when nothing is
 * scheduled. The boolean result tells whether a workbook was obtained.
 */
using System;
using System.Activities;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Resources;
using System.Collections.ObjectModel;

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
    [ExportMetadata("ID", "836363D1-8D4B-4B0A-A5AC-09D07C6175BE")]
    [ExportMetadata("Type", typeof(ExcelScope))]
    [ExportMetadata("Name", "ExcelScope")]
    [ExportMetadata("Description", "WF Activity: Create Excel Scope")]
    [ExportMetadata("Version", 1)]
    [ExportMetadata("Company", "Fentalin GmbH")]
    public class ExcelScope : CYVIVEXNativeActivity<bool>, ICyvivexPlugin
    {
        #region Internal Data
        /// <summary>
        /// This is kept in a workflow variable, so that each run has its own. It is disposed in
        /// OnChildCompleted after the last child has finished, or in Execute when no child runs.
        /// </summary>
        private Variable<ExcelEngine> _excelEngine = new Variable<ExcelEngine>();
        #endregion

        #region Public Properties
        [Browsable(false)]
        public Collection<Activity> Activities { get; set; }

        [Browsable(false)]
        public Collection<Variable> Variables { get; set; }

        public InArgument<string> FullPath { get; set; }

        /// <summary>
        /// Copied to the engine's DefaultVersion at the start of each Execute.
        /// </summary>
        [DefaultValue(ExcelVersion.Excel2016)]
        public ExcelVersion ExcelVersion { get; set; }

        [PasswordPropertyText(true)]
        public InArgument<string> Password { get; set; }

        public InArgument<bool> CreateIfNotExists { get; set; }

        public OutArgument<IWorkbook> Workbook { get; set; }
        #endregion

        #region Private Properties
        /// <summary>
        /// Index of the child that is running now; OnChildCompleted reads it to pick the next
        /// child, and as a workflow variable it is kept per run, not per activity object.
        /// </summary>
        private Variable<int> current = new Variable<int> { Default = 0 };
        #endregion

        #region Constructor
        public ExcelScope()
        {
            Activities = new Collection<Activity>();
            Variables = new Collection<Variable>();
        }
        #endregion

        #region Internal Functions
        protected override void Execute(NativeActivityContext context)
        {
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            
            bool result = false;
            // Only the create branch sets this; SaveExcel reads it to decide whether the workbook
            // has a file of its own.
            bool isNew = false;

            // Create the excel engine
            ExcelEngine excelEngine = new ExcelEngine();
            _excelEngine.Set(context, excelEngine);
            IWorkbook workbook = null;
            IApplication application = excelEngine.Excel;
            application.DefaultVersion = ExcelVersion;

            // Try to open excel workbook...
            string fullname = FullPath.Get(context);
            // A null or empty path skips both open and create, so workbook stays null and the
            // result is false.
            if (!string.IsNullOrEmpty(fullname))
            {
                if (System.IO.File.Exists(fullname))
                {
                    // An existing file is always opened, whatever CreateIfNotExists says.
                    workbook = application.Workbooks.Open(fullname);
                }
                else if (CreateIfNotExists.Get(context))
                {
                    isNew = true;
                    workbook = application.Workbooks.Create();
                }
            }
            
            // In case we have a workbook we push it onto the context stack...
            if (workbook != null)
            {
                result = true;
                // Added before any child is scheduled, so every nested activity can find the
                // workbook under this name; fullname is kept so that a newly created workbook can
                // later be saved to it.
                context.Properties.Add(ExcelWorkbookProperty.Name, new ExcelWorkbookProperty(workbook, isNew, fullname));
                
                // Also save the workflow instance data persistently for the workbook to be accessible within child activities...
                Workbook.Set(context, workbook);

                if (Activities.Count > 0)
                {
                    // Only the first child is started here; each later one is started from
                    // OnChildCompleted.
                    context.ScheduleActivity(Activities[0], OnChildCompleted);
                }
            }

            // With no child running, OnChildCompleted would never be reached, so the engine is
            // released here; for example, a missing file with CreateIfNotExists false gives result
            // false and an immediate dispose.
            if (!result || Activities.Count == 0)
            {
                excelEngine.Dispose();
            }

            Result.Set(context, result);
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.SetChildrenCollection(this.Activities);
            metadata.SetVariablesCollection(this.Variables);
            // Both internal variables are implementation variables, hidden from the workflow
            // author and kept apart from the Variables collection.
            metadata.AddImplementationVariable(this.current);
            metadata.AddImplementationVariable(this._excelEngine);
            base.CacheMetadata(metadata);
        }

        private void OnChildCompleted(NativeActivityContext context, ActivityInstance completed)
        {
            // With three children: after child 0, next is 1 and it is scheduled; after child 1,
            // next is 2; after child 2, next is 3, which is not below the count, so the chain ends
            // and the engine is disposed.
            int next = this.current.Get(context) + 1;

            if (next < this.Activities.Count)
            {
                context.ScheduleActivity(this.Activities[next], this.OnChildCompleted);
                this.current.Set(context, next);
                return;
            }

            // This runs only after the last child has finished.
            _excelEngine.Get(context).Dispose();
            // Clearing the variable drops the reference to the disposed engine.
            _excelEngine.Set(context, null);
        }

        protected override bool CanInduceIdle
        {
            get
            {
                // Activity might have children
                return true;
            }
        }
        #endregion
    }
}

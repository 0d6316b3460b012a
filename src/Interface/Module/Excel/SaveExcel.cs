/*
 * Workflow activity that saves the workbook of the enclosing ExcelScope. CacheMetadata requires an
 * ExcelScope ancestor, not a worksheet scope, and registers the optional FullPath argument.
 * Execute takes the workbook from the ExcelWorkbookProperty on the context and picks one of three
 * ways to save it. The result is false when no property or workbook is found, and true after any
 * of the saves.
 */
using System;
using System.Activities;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Resources;

using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;

using CYVIVEX.Kernel;
using CYVIVEX.Injection;
using CYVIVEX.Data;
using CYVIVEX.WorkflowBase;
using CYVIVEX.Interface.Module.Excel.Designers;


namespace CYVIVEX.Interface.Module.Excel
{
    /// <summary>
    /// Activity that saves the workbook of the surrounding excel scope...
    /// </summary>
    [Designer(typeof(CYVIVEXExcelSaveDesigner))]
    [CYVIVEX.WorkflowBase.Attributes.Category("CYVIVEX Excel Interop")]
    [Export(typeof(ICyvivexPlugin))]
    [ExportMetadata("ID", "B8C2B94A-8A89-4F15-9753-91E9EDF895EC")]
    [ExportMetadata("Type", typeof(SaveExcel))]
    [ExportMetadata("Name", "SaveExcel")]
    [ExportMetadata("Description", "WF Activity: Save Excel Workbook")]
    [ExportMetadata("Version", 1)]
    [ExportMetadata("Company", "Fentalin GmbH")]
    public class SaveExcel : NativeActivity<bool>, IUBIKActivity
    {
        #region Public Properties
        public InArgument<string> FullPath { get; set; }
        #endregion
        #region Internal Functions
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            bool parent = false;
            Activity activity = this;

            // Climbs the non-public Parent chain by reflection; any ExcelScope ancestor satisfies
            // the check, so the activity may also sit inside a worksheet scope within it.
            do
            {
                activity = activity.GetType().GetProperty("Parent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(activity, null) as Activity;
                parent = activity is ExcelScope;
            }
            while (activity != null && !parent);

            if (!parent)
            {
                metadata.AddValidationError("SaveExcel has to be embedded into an Excel scope activity");
            }

            // Registered by hand because base.CacheMetadata is not called; leaving FullPath unset
            // is allowed and selects one of the other save paths.
            RuntimeArgument fullPathArgument = new RuntimeArgument("FullPath", typeof(string), ArgumentDirection.In);
            metadata.Bind(FullPath, fullPathArgument);
            metadata.AddArgument(fullPathArgument);
        }

        protected override void Execute(NativeActivityContext context)
        {
            // Save either under a new path or just save normally...
            bool result = false;

            ExcelWorkbookProperty property = context.Properties.Find(ExcelWorkbookProperty.Name) as ExcelWorkbookProperty;
            if (property != null)
            {
                IWorkbook workbook = property.Workbook;
                if (workbook != null)
                {
                    // Case order: a non-empty FullPath wins, so "copy.xlsx" is written there even
                    // for an opened file; otherwise a new workbook goes to ExcelScope's path and
                    // an opened one back to its own file.
                    if (!string.IsNullOrEmpty(FullPath.Get(context)))
                    {
                        workbook.SaveAs(FullPath.Get(context));
                        result = true;
                    }
                    else if (property.IsNew)
                    {
                        // A workbook created by ExcelScope has no file behind it, so it is saved
                        // to the path given to ExcelScope.
                        workbook.SaveAs(property.FullPath);
                        result = true;
                    }
                    else
                    {
                        // Reached only for a workbook that ExcelScope opened from an existing
                        // file, so Save writes back to that file.
                        workbook.Save();
                        result = true;
                    }
                }
            }

            Result.Set(context, result);
        }

        #region WF 4 Sample Code
        protected override void Cancel(NativeActivityContext context)
        {
            Console.WriteLine("Cancel");
            if (context.IsCancellationRequested)
            {
                Console.WriteLine("IsCancellationRequested");
                context.CancelChildren();
            }
        }

        protected override void Abort(NativeActivityAbortContext context)
        {
            base.Abort(context);
            Console.WriteLine("Abort Reason: {0}", context.Reason.Message);
        }
        #endregion
        #endregion
    }
}

/*
 * Workflow activity that hands out the rows of the worksheet chosen by an enclosing
 * ExcelWorksheetScope. At design time, CacheMetadata walks up the activity tree to demand such a
 * scope and declares the Rows out argument. At run time, Execute reads the ExcelWorksheetProperty
 * that the scope put on the context and returns the sheet's row ranges.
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
    /// Activity that fetches all rows in the body of a worksheet as IRange[]...
    /// </summary>
    [Designer(typeof(CYVIVEXExcelRangeDesigner))]
    [CYVIVEX.WorkflowBase.Attributes.Category("CYVIVEX Excel Interop")]
    [Export(typeof(ICyvivexPlugin))]
    [ExportMetadata("ID", "F30862E5-ED7A-4A7C-BAF1-8316C22E8C8A")]
    [ExportMetadata("Type", typeof(GetExcelRows))]
    [ExportMetadata("Name", "GetExcelRows")]
    [ExportMetadata("Description", "WF Activity: Get Excel Range")]
    [ExportMetadata("Version", 1)]
    [ExportMetadata("Company", "Fentalin GmbH")]
    public class GetExcelRows : NativeActivity<bool>, IUBIKActivity
    {
        #region Internal Data
        protected ExcelWorksheetProperty _worksheetProp;
        #endregion
        #region Public Properties
        public OutArgument<IRange[]> Rows { get; set; }
        #endregion
        #region Constructor
        public GetExcelRows()
        {
        }
        #endregion
        #region Internal Functions
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            bool parent = false;
            Activity activity = this;

            // Reads the non-public Parent property by reflection on each step, climbing until an
            // ExcelWorksheetScope is met or the chain ends in null, which triggers the validation
            // error below.
            do
            {
                activity = activity.GetType().GetProperty("Parent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(activity, null) as Activity;
                parent = activity is ExcelWorksheetScope;
            }
            while (activity != null && !parent);

            if (!parent)
            {
                metadata.AddValidationError("GetExcelRows has to be embedded into an Excel worksheet scope activity");
            }

            // Because base.CacheMetadata is not called, the Rows argument must be bound and
            // registered here, or the runtime would not assign it.
            RuntimeArgument rowsArgument = new RuntimeArgument("Rows", typeof(IRange[]), ArgumentDirection.Out);
            metadata.Bind(Rows, rowsArgument);
            metadata.AddArgument(rowsArgument);
        }

        protected override void Execute(NativeActivityContext context)
        {
            // Get worksheet...
            bool result = false;
            // Looks the property up by name; it is null outside a worksheet scope, which leaves
            // Rows unset and the result false.
            ExcelWorksheetProperty worksheetProp = context.Properties.Find(ExcelWorksheetProperty.Name) as ExcelWorksheetProperty;
            _worksheetProp = worksheetProp;

            if (worksheetProp != null)
            {
                // The array comes from XlsIO's Worksheet.Rows; the result is true once the
                // property is found, even if the array is empty.
                IRange[] rows = worksheetProp.Worksheet.Rows;
                Rows.Set(context, rows);

                result = true;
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

/*
 * Workflow activity that hands out the columns of the worksheet chosen by an enclosing
 * ExcelWorksheetScope. At design time, CacheMetadata walks up the activity tree to demand such a
 * scope and declares the Columns out argument. At run time, Execute reads the
 * ExcelWorksheetProperty that the scope put on the context and returns the sheet's column ranges.
 */
using System;
using System.Activities;
using System.Resources;

using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;

using CYVIVEX.Kernel;
using CYVIVEX.Injection;
using CYVIVEX.Data;
using CYVIVEX.WorkflowBase;
using CYVIVEX.Interface.Module.Excel.Designers;
using System.ComponentModel;
using System.ComponentModel.Composition;

namespace CYVIVEX.Interface.Module.Excel
{
    /// <summary>
    /// Activity that fetches all columns in the body of a worksheet as IRange[]...
    /// </summary>
    [Designer(typeof(CYVIVEXExcelRangeDesigner))]
    [CYVIVEX.WorkflowBase.Attributes.Category("CYVIVEX Excel Interop")]
    [Export(typeof(ICyvivexPlugin))]
    [ExportMetadata("ID", "D9812F49-DC28-46D1-B80E-952A0C2BCB61")]
    [ExportMetadata("Type", typeof(GetExcelColumns))]
    [ExportMetadata("Name", "GetExcelColumns")]
    [ExportMetadata("Description", "WF Activity: Get Excel Range")]
    [ExportMetadata("Version", 1)]
    [ExportMetadata("Company", "Fentalin GmbH")]
    public class GetExcelColumns : NativeActivity<bool>, IUBIKActivity
    {
        #region Internal Data
        protected ExcelWorksheetProperty _worksheetProp;
        #endregion

        #region Public Properties
        public OutArgument<IRange[]> Columns { get; set; }
        #endregion

        #region Constructor
        public GetExcelColumns()
        {
        }
        #endregion

        #region Internal Functions
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            bool parent = false;
            Activity activity = this;

            // Reads the non-public Parent property by reflection on each step, climbing until an
            // ExcelWorksheetScope is met or the chain ends in null; a GetExcelColumns placed
            // directly in an ExcelScope climbs past it to null and gets the validation error
            // below.
            do
            {
                activity = activity.GetType().GetProperty("Parent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(activity, null) as Activity;
                parent = activity is ExcelWorksheetScope;
            }
            while (activity != null && !parent);
            
            if (!parent)
            {
                metadata.AddValidationError("GetExcelColumns has to be embedded into an Excel worksheet scope activity");
            }

            // Because base.CacheMetadata is not called, the runtime does not pick up the argument
            // by itself, so Columns is bound and registered explicitly here.
            RuntimeArgument columnsArgument = new RuntimeArgument("Columns", typeof(IRange[]), ArgumentDirection.Out);
            metadata.Bind(Columns, columnsArgument);
            metadata.AddArgument(columnsArgument);
        }

        protected override void Execute(NativeActivityContext context)
        {
            // Get worksheet...
            bool result = false;
            // Looks the property up by name; it is null outside a worksheet scope, which leaves
            // Columns unset and the result false.
            ExcelWorksheetProperty worksheetProp = context.Properties.Find(ExcelWorksheetProperty.Name) as ExcelWorksheetProperty;
            _worksheetProp = worksheetProp;
            
            if (worksheetProp != null)
            {
                // The array comes from XlsIO's Worksheet.Columns; the result is true once the
                // property is found, even if the array is empty.
                IRange[] columns = worksheetProp.Worksheet.Columns;
                Columns.Set(context, columns);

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

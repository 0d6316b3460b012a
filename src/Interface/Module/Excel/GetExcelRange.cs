/*
 * Workflow activity that reads one range of the enclosing ExcelWorksheetScope's worksheet by its
 * address text and returns it through the Range out argument. CacheMetadata checks for that scope
 * and for a bound RangeIndex, and registers both arguments by hand. Execute takes the sheet from
 * the ExcelWorksheetProperty on the context and passes the given address to the worksheet indexer.
 * The boolean result reports whether a range was returned.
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
    /// Activity that fetches a range of a worksheet by its index as IRange...
    /// </summary>
    [Designer(typeof(CYVIVEXExcelRangeDesigner))]
    [CYVIVEX.WorkflowBase.Attributes.Category("CYVIVEX Excel Interop")]
    [Export(typeof(ICyvivexPlugin))]
    [ExportMetadata("ID", "63A28C97-D68D-428D-B494-8FD49F12E080")]
    [ExportMetadata("Type", typeof(GetExcelRange))]
    [ExportMetadata("Name", "GetExcelRange")]
    [ExportMetadata("Description", "WF Activity: Get Excel Range")]
    [ExportMetadata("Version", 1)]
    [ExportMetadata("Company", "Fentalin GmbH")]
    public class GetExcelRange : NativeActivity<bool>, IUBIKActivity
    {
        #region Internal Data
        protected ExcelWorksheetProperty _worksheetProp;
        #endregion

        #region Public Properties
        public InArgument<string> RangeIndex { get; set; }

        public OutArgument<IRange> Range { get; set; }
        #endregion
        #region Constructor
        public GetExcelRange()
        {
        }
        #endregion

        #region Internal Functions
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            bool parent = false;
            Activity activity = this;

            // Climbs the non-public Parent chain by reflection until an ExcelWorksheetScope or
            // null is reached; only a worksheet scope ancestor, not a plain ExcelScope, passes.
            do
            {
                activity = activity.GetType().GetProperty("Parent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(activity, null) as Activity;
                parent = activity is ExcelWorksheetScope;
            }
            while (activity != null && !parent);
            
            if (!parent)
            {
                metadata.AddValidationError("GetExcelRange has to be embedded into an Excel worksheet scope activity");
            }

            // This only catches an argument that was never set; an argument that evaluates to an
            // empty string passes validation and is handled in Execute.
            if (RangeIndex == null)
            {
                metadata.AddValidationError("Property 'RangeIndex' of GetExcelRange activity cannot be null or empty");
            }

            // base.CacheMetadata is not called, so both arguments must be bound and added here for
            // the runtime to evaluate and assign them.
            RuntimeArgument rangeIndexArgument = new RuntimeArgument("RangeIndex", typeof(string), ArgumentDirection.In);
            metadata.Bind(RangeIndex, rangeIndexArgument);
            metadata.AddArgument(rangeIndexArgument);
            RuntimeArgument rangeArgument = new RuntimeArgument("Range", typeof(IRange), ArgumentDirection.Out);
            metadata.Bind(Range, rangeArgument);
            metadata.AddArgument(rangeArgument);
        }

        protected override void Execute(NativeActivityContext context)
        {
            // Get worksheet...
            bool result = false;
            // Null outside a worksheet scope, in which case Range stays unset and the result is
            // false.
            ExcelWorksheetProperty worksheetProp = context.Properties.Find(ExcelWorksheetProperty.Name) as ExcelWorksheetProperty;
            _worksheetProp = worksheetProp;
            
            if (worksheetProp != null)
            {
                IWorksheet worksheet = worksheetProp.Worksheet;

                // Try to get range...
                string rangeIndex = RangeIndex.Get(context);
                // A null or empty address leaves Range unset and the result false.
                if (!string.IsNullOrEmpty(rangeIndex))
                {
                    // The address goes to the worksheet indexer as given, for example "A1" for one
                    // cell or "A1:C3" for a block.
                    IRange range = worksheet[rangeIndex];
                    // Range is set, and the result becomes true, only when the indexer yields a
                    // range.
                    if (range != null)
                    {
                        Range.Set(context, range);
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

using System.Activities;
using Syncfusion.XlsIO;
using CYVIVEX.WorkflowBase.Activities.Interface;

namespace CYVIVEX.Interface.Module.Excel
{
    /// <summary>
    /// Implementation of a property to store a reference to the worksheet object in the context of an excel worksheet scope activity...
    /// </summary>
    public class ExcelWorksheetProperty : NestedExecutionProperty<IWorksheet>
    {
        #region Internal Data
        private IWorksheet _worksheet;
        private bool _isNew;
        #endregion
        #region NestedExecutionProperty`1 Overrides
        /// <summary>
        /// Key that GetExcelRows, GetExcelColumns and GetExcelRange use to find the sheet.
        /// </summary>
        public const string Name = "ExcelWorksheetProperty";

        /// <summary>
        /// isNew is true only when ExcelWorksheetScope created the sheet.
        /// </summary>
        public ExcelWorksheetProperty(IWorksheet worksheet, bool isNew)
        {
            _worksheet = worksheet;
            _isNew = isNew;
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Reference to the current worksheet...
        /// </summary>
        public IWorksheet Worksheet { get { return _worksheet; } }

        /// <summary>
        /// Indicating if worksheet needed to be created or exists already...
        /// </summary>
        public bool IsNew { get { return _isNew; } }
        #endregion
    }
}

using System.Activities;
using Syncfusion.XlsIO;

using CYVIVEX.WorkflowBase.Activities.Interface;

namespace CYVIVEX.Interface.Module.Excel
{
    /// <summary>
    /// Implementation of a property to store a reference to the workbook object in the context of an excel scope activity...
    /// </summary>
    public class ExcelWorkbookProperty : NestedExecutionProperty<IWorkbook>
    {
        #region Internal Data
        private IWorkbook _workbook;
        private bool _isNew;
        private string _fullPath;
        #endregion

        #region NestedExecutionProperty`1 Overrides
        /// <summary>
        /// Key under which the property is registered and found in the execution context.
        /// </summary>
        public const string Name = "ExcelWorkbookProperty";

        /// <summary>
        /// fullPath is the path given to ExcelScope, even when the workbook was newly created.
        /// </summary>
        public ExcelWorkbookProperty(IWorkbook workbook, bool isNew, string fullPath)
        {
            _workbook = workbook;
            _isNew = isNew;
            _fullPath = fullPath;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Reference to the current workbook...
        /// </summary>
        public IWorkbook Workbook { get { return _workbook; } }

        /// <summary>
        /// Indicating if workbook was newly created or opened...
        /// </summary>
        public bool IsNew { get { return _isNew; } }

        /// <summary>
        /// Fullpath of the workbook...
        /// </summary>
        public string FullPath { get { return _fullPath; } }
        #endregion
    }
}

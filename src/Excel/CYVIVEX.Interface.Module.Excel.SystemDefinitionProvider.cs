using System;
using CYVIVEX.Kernel;

namespace CYVIVEX.Excel
{
    /// <summary>
    /// Class to provide all versions of the system definitions for the Excel plugin
    /// </summary>
    public class ExcelSystemDefinitionProvider : CYVIVEX.Data.SystemDefinitionProviderBase
    {
        #region Internal Members
        /// <summary>
        /// Created lazily by Instance, and never reset afterwards.
        /// </summary>
        private static ExcelSystemDefinitionProvider instance;
        #endregion

        #region SystemDefinitionProviderBase Members
        public override Guid ModuleID
        {
            // Ties the system definitions to the module entry that ExcelPlugin exports.
            get { return ExcelPlugin.ID; }
        }
        #endregion

        #region Singleton Constructor and Instance
        /// <summary>
        /// Instance of ExcelSystemDefinitionProvider as singleton...
        /// </summary>
        public static ExcelSystemDefinitionProvider Instance
        {
            get
            {
                // The lazy creation has no lock, so two threads that call this at the same moment
                // may each create a provider.
                return instance ?? (instance = new ExcelSystemDefinitionProvider());
            }
        }

        /// <summary>
        /// The provider holds exactly one definitions version, V400. A newer version would be added
        /// to this array.
        /// </summary>
        private ExcelSystemDefinitionProvider()
            : base(new CYVIVEX.Data.ISystemDefinitions[] { new ExcelSystemDefinitions_V400() })
        {
        }
        #endregion
    }
}

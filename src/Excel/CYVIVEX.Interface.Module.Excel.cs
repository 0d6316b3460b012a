using System;
using System.Linq;

using System.ComponentModel.Composition;

using CYVIVEX.Kernel;
using CYVIVEX.Injection;

namespace CYVIVEX.Excel
{
    //-------------------------------------------------------------------------------------------------------------------
    // Main plugin class. Always needs to be exported as CyvivexPlugin.
    //-------------------------------------------------------------------------------------------------------------------
    
    [Export(typeof(ICyvivexPlugin))]
    [ExportMetadata("ID", "A40FEB47-45C6-417D-A737-4CCDAEFAE208")]
    [ExportMetadata("Type", typeof(ExcelPlugin))]
    [ExportMetadata("Name", "CYVIVEX.Interface.Module.Excel")]
    [ExportMetadata("Description", "Library for importing and exporting from and to Excel")]
    [ExportMetadata("Version", 1)]
    [ExportMetadata("Company", "Fentalin GmbH")]
    [ExportMetadata("MinimumKernelVersion", "2.6.3.0.6")]
    public class ExcelPlugin : ICyvivexModule
    {
        #region IMetaInformationProvider Members
        /// <summary>
        /// Returns the same value as the "ID" export metadata above, so the system definitions and
        /// the plug-in registration refer to one module.
        /// </summary>
        public static Guid ID { get { return Guid.Parse("A40FEB47-45C6-417D-A737-4CCDAEFAE208"); } }
        #endregion

        #region IModule Members
        public CYVIVEX.Data.ISystemDefinitionProvider SystemDefinitionsProvider
        {
            get
            {
                // Every call goes through the shared provider instance rather than creating a new
                // provider.
                return ExcelSystemDefinitionProvider.Instance;
            }
        }

        /// <summary>
        /// Initialize Plugin...
        /// </summary>
        public void Initialize(CYVIVEXEnvironment environment)
        {
            // The license is registered again in ExcelScope.Execute, so the workflow activities do
            // not depend on this method having run first.
            global::Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
        }

        /// <summary>
        /// Check if plugin is already initialized...
        /// </summary>
        /// <returns>Return true if initialized, return false if not...</returns>
        public bool Initialized()
        {
            // Always reports true, because Initialize keeps no state that could be missing.
            return true;
        }

        /// <summary>
        /// Terminate plugin and free all resources...
        /// </summary>
        public void Terminate()
        {
        }
        #endregion
    }
}

using System;
using CYVIVEX.Kernel;

namespace CYVIVEX.Excel
{
    /// <summary>
    /// Class containing Excel plugin specific system definitions. Establish all plugin specific data elements such as metaclasses, 
    /// metaproperties. All metaclass names need to be unique, best to add extension ".(plugin name)" to the metaclasses defined in the
    /// plugin...
    /// </summary>
    internal class ExcelSystemDefinitions_V400 : CYVIVEX.Data.SystemDefinitionsBase
    {
        #region Internal System Versions
        /// <summary>
        /// Current version of the system definitions...
        /// </summary>
        public static Version VERSION = new Version(4, 0, 0, 0);
        #endregion

        #region SystemDefinitionsBase Members
        /// <summary>
        /// Returns the static VERSION field, so changing that field changes the reported version.
        /// </summary>
        public override Version Version
        {
            get { return VERSION; }
        }

        /// <summary>
        /// The plug-in defines no classifications, meta classes, meta properties or selective
        /// lists. Each of these methods returns an empty list.
        /// </summary>
        public override CYVIVEXClassList<MetaClass> DefineSystemClassifications(CYVIVEXEnvironment environment)
        {
            return new CYVIVEXClassList<MetaClass>();
        }

        public override CYVIVEXClassList<MetaClass> DefineSystemMetaClasses(CYVIVEXEnvironment environment)
        {
            return new CYVIVEXClassList<MetaClass>();
        }

        public override CYVIVEXClassList<MetaProperty> DefineSystemMetaProperties(CYVIVEXEnvironment environment)
        {
            return new CYVIVEXClassList<MetaProperty>();
        }

        public override CYVIVEXClassList<SelectiveList> DefineSystemSelectiveLists(CYVIVEXEnvironment environment)
        {
            return new CYVIVEXClassList<SelectiveList>();
        }

        /// <summary>
        /// Update existing system definitions...
        /// </summary>
        /// <param name="environment"></param>
        public override void UpdateSystemContent(CYVIVEXEnvironment environment)
        {
            UpdateModuleDefinition(environment);
        }

        /// <summary>
        /// Looks up or creates the module object under ExcelPlugin.ID, sets its name and namespace,
        /// and saves it. Running this again updates the same object instead of adding a second one.
        /// </summary>
        protected void UpdateModuleDefinition(CYVIVEXEnvironment environment)
        {
            BaseClass module = environment.GetSystemMetaClass(SystemObjects.Module).GetOrCreateInstance(ExcelPlugin.ID) as BaseClass;

            module.Name = "Excel";
            module.Namespace = "Excel";

            int langIndex;
            // A description is set only for languages the host has configured. A language that is
            // missing is skipped without any error.
            if (environment.LanguageManager.TryGetLanguageIndex("de", out langIndex))
            {
                module.SetInternationalDescription(langIndex, "CYVIVEX Excel Plugin. (C) Fentalin GmbH");
            }

            if (environment.LanguageManager.TryGetLanguageIndex("en", out langIndex))
            {
                module.SetInternationalDescription(langIndex, "CYVIVEX Excel Plugin. (C) Fentalin GmbH");
            }
            
            // Saved once, after all fields and descriptions have been set.
            module.Save();
        }
        #endregion
    }
}

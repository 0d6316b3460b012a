/*
 * Loads the plugin assembly into a MEF CompositionContainer and checks that every exported
 * ICyvivexPlugin part carries a distinct ID and Name and that the exported types match the
 * activity list plus ExcelPlugin. It also drives the module's Initialize, UpdateSystemContent and
 * Terminate against a CYVIVEXEnvironment, and checks the single module object and its per-language
 * descriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

using CYVIVEX.Data;
using CYVIVEX.Excel;
using CYVIVEX.Injection;
using CYVIVEX.Interface.Module.Excel;
using CYVIVEX.Kernel;
using Xunit;

namespace CYVIVEX.Interface.Module.Excel.Tests
{
    public class HostTests
    {
        private const string Description = "CYVIVEX Excel Plugin. (C) Fentalin GmbH";

        [Fact]
        public void Catalog_FindsTheModuleAndSixActivitiesUnderDistinctIdsAndNames()
        {
            using (CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(ExcelPlugin).Assembly)))
            {
                // Asking for IDictionary metadata returns each export's raw metadata, keyed "ID",
                // "Name" and "Type".
                List<IDictionary<string, object>> parts = container.GetExports<ICyvivexPlugin, IDictionary<string, object>>().Select(export => export.Metadata).ToList();

                // Seven means the six activities plus the module itself.
                Assert.Equal(7, parts.Select(part => part["ID"]).Distinct().Count());
                Assert.Equal(7, parts.Select(part => part["Name"]).Distinct().Count());
                Assert.Equal(CYVIVEXActivities.ActivityList().Append(typeof(ExcelPlugin)).OrderBy(type => type.Name),
                    parts.Select(part => (Type)part["Type"]).OrderBy(type => type.Name));
            }
        }

        [Fact]
        public void Module_UpdateSystemContentTwice_KeepsOneModuleObject()
        {
            CYVIVEXEnvironment environment = new CYVIVEXEnvironment("de", "en");
            ICyvivexModule module = new ExcelPlugin();
            module.Initialize(environment);
            Assert.True(module.Initialized());
            Assert.Equal(ExcelPlugin.ID, module.SystemDefinitionsProvider.ModuleID);
            ISystemDefinitions definitions = Assert.Single(module.SystemDefinitionsProvider.SystemDefinitions);
            Assert.Equal(new Version(4, 0, 0, 0), definitions.Version);
            Assert.Empty(definitions.DefineSystemClassifications(environment));
            Assert.Empty(definitions.DefineSystemMetaClasses(environment));
            Assert.Empty(definitions.DefineSystemMetaProperties(environment));
            Assert.Empty(definitions.DefineSystemSelectiveLists(environment));

            definitions.UpdateSystemContent(environment);
            definitions.UpdateSystemContent(environment);
            module.Terminate();

            BaseClass moduleObject = Assert.Single(environment.GetSystemMetaClass(SystemObjects.Module).Instances);
            Assert.Same(moduleObject, environment.GetSystemMetaClass(SystemObjects.Module).GetOrCreateInstance(ExcelPlugin.ID));
            Assert.Equal("Excel", moduleObject.Name);
            Assert.Equal("Excel", moduleObject.Namespace);
            // Descriptions are read by index in the order the environment's languages were passed.
            Assert.Equal(Description, moduleObject.GetInternationalDescription(0));
            Assert.Equal(Description, moduleObject.GetInternationalDescription(1));
        }

        [Fact]
        public void UpdateSystemContent_SkipsALanguageTheHostLacks()
        {
            CYVIVEXEnvironment environment = new CYVIVEXEnvironment("fr", "en");
            // The shared provider instance is used directly, without initializing a module. With
            // "fr" in the first slot, index 0 stays null.
            ExcelSystemDefinitionProvider.Instance.SystemDefinitions.Single().UpdateSystemContent(environment);

            BaseClass moduleObject = Assert.Single(environment.GetSystemMetaClass(SystemObjects.Module).Instances);
            Assert.Null(moduleObject.GetInternationalDescription(0));
            Assert.Equal(Description, moduleObject.GetInternationalDescription(1));
        }

        [Fact]
        public void ActivityList_GivesTheSixActivitiesSortedByName()
        {
            // The exact order here is the sort by type name.
            Assert.Equal(new[] { typeof(ExcelScope), typeof(ExcelWorksheetScope), typeof(GetExcelColumns), typeof(GetExcelRange), typeof(GetExcelRows), typeof(SaveExcel) },
                CYVIVEXActivities.ActivityList());
        }
    }
}

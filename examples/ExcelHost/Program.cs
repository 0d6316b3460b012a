/*
 * Runs the Excel plug-in from the command line in five steps. It lists the exported plug-in parts
 * by their metadata and takes the ExcelPlugin part as the module. It initializes that module,
 * applies each of its system definitions to an environment with the languages "de" and "en", and
 * prints the module objects saved there and the activity names. It then runs one workflow on the
 * workbook and worksheet given as arguments, where three variables carry the rows, the columns and
 * cell A1 from the get activities to a WriteLine, followed by SaveExcel. Finally the worksheet is
 * printed as JSON and the module is terminated.
 */
using System;
using System.Activities;
using System.Activities.Statements;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;

using Syncfusion.XlsIO;

using CYVIVEX.Data;
using CYVIVEX.Excel;
using CYVIVEX.Injection;
using CYVIVEX.Interface.Module.Excel;
using CYVIVEX.Kernel;

namespace ExcelHost
{
    /// <summary>
    /// Does the host's part: finds the plug-in's parts, starts the module, and runs one workflow of
    /// every activity on the workbook and worksheet named on the command line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Fewer than two arguments prints the usage line to standard error and exits with 2
            // before anything is loaded; the third argument is optional.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ExcelHost <workbook.xlsx> <worksheet> [<save-as.xlsx>]");
                return 2;
            }
            // Null when no third argument is given; it is passed on as SaveExcel's FullPath, and
            // in the JSON step the ?? falls back to the workbook from the first argument.
            string savePath = args.Length > 2 ? args[2] : null;

            // 1. Discovery
            CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(ExcelPlugin).Assembly));
            // Only the assembly that holds ExcelPlugin is searched, and ToList enumerates the
            // exports once. Reading Metadata does not create the parts, but every part must carry
            // Name and ID entries, or the dictionary indexer below throws.
            List<Lazy<ICyvivexPlugin, IDictionary<string, object>>> exports = container.GetExports<ICyvivexPlugin, IDictionary<string, object>>().ToList();
            Console.WriteLine("Plug-in parts:");
            foreach (Lazy<ICyvivexPlugin, IDictionary<string, object>> export in exports)
            {
                Console.WriteLine("  {0} {1}", export.Metadata["Name"], export.Metadata["ID"]);
            }

            // 2. Module life cycle and system definitions
            ICyvivexModule module = (ICyvivexModule)exports.Single(export => (Type)export.Metadata["Type"] == typeof(ExcelPlugin)).Value;
            // The languages keep this order, so "de" gets index 0 and "en" index 1 in the lookups
            // below.
            CYVIVEXEnvironment environment = new CYVIVEXEnvironment("de", "en");
            // The module above was chosen by Single, which throws unless exactly one part has Type
            // metadata equal to ExcelPlugin, so every part needs a Type entry; Value creates that
            // part. Initialize must run before the system definitions are read.
            module.Initialize(environment);
            Console.WriteLine("Initialized: {0}", module.Initialized());
            // For each definitions object, in array order, the four Define calls are made only to
            // print their counts; UpdateSystemContent is called after them with the same
            // environment.
            foreach (ISystemDefinitions definitions in module.SystemDefinitionsProvider.SystemDefinitions)
            {
                Console.WriteLine("System definitions {0}: {1} classifications, {2} meta classes, {3} meta properties, {4} selective lists",
                    definitions.Version,
                    definitions.DefineSystemClassifications(environment).Count,
                    definitions.DefineSystemMetaClasses(environment).Count,
                    definitions.DefineSystemMetaProperties(environment).Count,
                    definitions.DefineSystemSelectiveLists(environment).Count);
                definitions.UpdateSystemContent(environment);
            }
            // Only Module instances that were saved into the environment are listed;
            // GetSystemMetaClass creates an empty meta class on first request, so if none was
            // saved, nothing prints.
            foreach (BaseClass moduleObject in environment.GetSystemMetaClass(SystemObjects.Module).Instances)
            {
                Console.WriteLine("Module object: Name {0}, Namespace {1}", moduleObject.Name, moduleObject.Namespace);
                foreach (string language in new[] { "de", "en" })
                {
                    int index;
                    // The bool result is ignored; both codes were registered above, so they are
                    // found, but an unknown code would leave index at -1 and the description would
                    // come back null.
                    environment.LanguageManager.TryGetLanguageIndex(language, out index);
                    Console.WriteLine("  {0}: {1}", language, moduleObject.GetInternationalDescription(index));
                }
            }

            // 3. Activity catalogue
            Console.WriteLine("Activities: {0}", string.Join(", ", CYVIVEXActivities.ActivityList().Select(type => type.Name)));

            // 4. One workflow of every activity
            Variable<IRange[]> rows = new Variable<IRange[]>();
            // The three variables are declared on the outer ExcelScope further down, not on the
            // worksheet scope; the get activities fill them through OutArguments, and the
            // WriteLine reads them in the same run.
            Variable<IRange[]> columns = new Variable<IRange[]>();
            Variable<IRange> firstCell = new Variable<IRange>();
            ExcelWorksheetScope worksheetScope = new ExcelWorksheetScope
            {
                WorksheetName = new InArgument<string>(args[1]),
                CreateIfNotExists = new InArgument<bool>(true)
            };
            worksheetScope.Activities.Add(new GetExcelRows { Rows = new OutArgument<IRange[]>(rows) });
            worksheetScope.Activities.Add(new GetExcelColumns { Columns = new OutArgument<IRange[]>(columns) });
            worksheetScope.Activities.Add(new GetExcelRange { RangeIndex = new InArgument<string>("A1"), Range = new OutArgument<IRange>(firstCell) });
            // The text is built only when WriteLine runs; if a variable is still unset by then,
            // Length or Text is read on null and throws.
            worksheetScope.Activities.Add(new WriteLine
            {
                Text = new InArgument<string>(context => string.Format("Rows: {0}, columns: {1}, A1: '{2}'",
                    rows.Get(context).Length, columns.Get(context).Length, firstCell.Get(context).Text))
            });
            ExcelScope scope = new ExcelScope
            {
                FullPath = new InArgument<string>(args[0]),
                CreateIfNotExists = new InArgument<bool>(true)
            };
            scope.Variables.Add(rows);
            scope.Variables.Add(columns);
            scope.Variables.Add(firstCell);
            scope.Activities.Add(worksheetScope);
            scope.Activities.Add(new SaveExcel { FullPath = new InArgument<string>(savePath) });
            // Invoke validates the whole tree first and throws InvalidWorkflowException on any
            // error before an activity runs; otherwise it runs the tree to its end and returns the
            // scope's Result.
            Console.WriteLine("ExcelScope result: {0}", WorkflowInvoker.Invoke(scope));

            // 5. The saved worksheet as JSON
            ExcelToJsonConverter converter = new ExcelToJsonConverter(new FileInfo(savePath ?? args[0]), args[1]);
            Console.WriteLine(converter.Convert());

            // Reached only when every step above succeeded; an exception leaves Main without
            // calling Terminate.
            module.Terminate();
            return 0;
        }
    }
}

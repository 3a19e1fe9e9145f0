/*
 * Defines the Revit external commands for importing a plan. The import asks for a plan JSON file,
 * checks its format and version, and looks for an optional family mapping file. It then runs the
 * model build inside one manual transaction and shows either a count summary or the error.
 * ExchangeJson holds the single serializer configuration used for both the plan and the mapping. A
 * read-only command gathers family types of given categories, sorted by family and type name.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ZenneLio
{
    public static class ExchangeJson
    {
        /// <summary>
        /// Plan and mapping share these settings, so both are parsed the same way. Unknown keys are
        /// skipped instead of throwing, and JSON nulls leave the property at its default.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

        /// <summary>
        /// A JSON null yields null and malformed text throws. Both callers check for null and catch
        /// exceptions.
        /// </summary>
        public static T Read<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);
    }

    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class ImportJalviniaCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData data, ref string message, ElementSet elements)
        {
            // ActiveUIDocument is null when no document is open, so that case ends as Cancelled
            // with the same message as a missing document.
            UIDocument ui = data.Application.ActiveUIDocument;
            Document doc = ui == null ? null : ui.Document;
            if (doc == null)
            {
                TaskDialog.Show("Витрима", "Откройте проект.");
                return Result.Cancelled;
            }
            if (doc.IsFamilyDocument)
            {
                TaskDialog.Show("Витрима", "Откройте проект, не редактор семейства.");
                return Result.Cancelled;
            }

            string path = PickPlan();
            if (string.IsNullOrEmpty(path))
            {
                return Result.Cancelled;
            }

            ExchangeFile file;
            try
            {
                // Any read or parse exception, such as a locked file or malformed JSON, is shown
                // with its message. The command then fails before any transaction is opened.
                file = ExchangeJson.Read<ExchangeFile>(File.ReadAllText(path));
            }
            catch (System.Exception ex)
            {
                TaskDialog.Show("Витрима", "Файл не читается.\n" + ex.Message);
                return Result.Failed;
            }
            // Format is compared case-sensitively and must be exactly "zennelio"; a file with no
            // format key is rejected here, not deep inside the build.
            if (file == null || file.Format != "zennelio")
            {
                TaskDialog.Show("Витрима", "Это не файл планировки Витримы.");
                return Result.Failed;
            }
            // A missing version deserializes to 0 and gets the same "newer file" message as a
            // higher version.
            if (file.Version != 1)
            {
                TaskDialog.Show("Витрима", "Файл новее этого плагина. Обновите дополнение.");
                return Result.Failed;
            }

            // The mapping is loaded before the transaction starts. It is never null, because
            // LoadMapping falls back to an empty MappingFile.
            MappingFile mapping = LoadMapping(path);

            using (Transaction t = new Transaction(doc, "Витрима: загрузить план"))
            {
                // Everything the build creates goes into this one transaction, so an exception
                // anywhere rolls back the whole import.
                t.Start();
                try
                {
                    BuildReport report = ModelBuilder.Build(doc, file, mapping);
                    // A commit that returns any status other than Committed is turned into an
                    // exception, so it takes the same failure path.
                    if (t.Commit() != TransactionStatus.Committed) throw new InvalidOperationException("Revit отменил изменения.");
                    // The report is shown only after Commit, so a commit that throws or rolls back
                    // is reported as a failure instead of a success.
                    ShowReport(report);
                    return Result.Succeeded;
                }
                catch (System.Exception ex)
                {
                    // RollBack is valid only while the transaction is still started; after a
                    // failed Commit it may already be closed.
                    if (t.GetStatus() == TransactionStatus.Started) t.RollBack();
                    message = ex.Message;
                    TaskDialog.Show("Витрима", "Не удалось построить модель.\n" + ex.Message);
                    return Result.Failed;
                }
            }
        }

        static string PickPlan()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "План Витримы";
                dialog.Filter = "План Витримы (*.json)|*.json";
                // With CheckFileExists set, the dialog will not accept a name that doesn't exist,
                // so any returned path existed when it was picked.
                dialog.CheckFileExists = true;
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }

        /// <summary>
        /// jalvinia-mapping.json next to the plan first, then a .mapping.json
        /// named after the plan, then jalvinia-mapping.json beside this assembly.
        /// </summary>
        static MappingFile LoadMapping(string planPath)
        {
            // Order is the lookup priority: the first candidate that exists and parses wins. For
            // plan "C:\p\home.json" these are "C:\p\jalvinia-mapping.json",
            // "C:\p\home.mapping.json", then the file beside the add-in assembly.
            string[] candidates =
            {
                Path.Combine(Path.GetDirectoryName(planPath) ?? "", "jalvinia-mapping.json"),
                Path.ChangeExtension(planPath, ".mapping.json"),
                Path.Combine(Path.GetDirectoryName(typeof(ImportJalviniaCommand).Assembly.Location) ?? "", "jalvinia-mapping.json")
            };
            foreach (string candidate in candidates)
            {
                if (!File.Exists(candidate)) continue;
                try
                {
                    MappingFile mapping = ExchangeJson.Read<MappingFile>(File.ReadAllText(candidate));
                    if (mapping != null) return mapping;
                }
                catch { /* unreadable mapping falls through to the next candidate */ }
            }
            // Reached when no candidate exists or none parsed to a non-null mapping.
            return new MappingFile();
        }

        static void ShowReport(BuildReport report)
        {
            new TaskDialog("Витрима")
            {
                MainInstruction = "План загружен",
                MainContent = report.Summary()
            }.Show();
        }
    }

    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.ReadOnly)]
    public partial class ListFamiliesCommand : IExternalCommand
    {
        /// <summary>
        /// Each category is turned into its ElementId, and only FamilySymbols whose category
        /// matches one of them are kept; symbols with no category are skipped. Results are
        /// anonymous objects with lowercase family and type members, ordered by family name and
        /// then type name.
        /// </summary>
        static List<object> Symbols(Document doc, params BuiltInCategory[] categories)
        {
            List<ElementId> ids = new List<ElementId>();
            foreach (BuiltInCategory category in categories) ids.Add(new ElementId(category));
            return new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .Where(symbol => symbol.Category != null && ids.Any(id => symbol.Category.Id == id))
                .OrderBy(symbol => symbol.FamilyName).ThenBy(symbol => symbol.Name)
                .Select(symbol => (object)new { family = symbol.FamilyName, type = symbol.Name })
                .ToList();
        }
    }
}

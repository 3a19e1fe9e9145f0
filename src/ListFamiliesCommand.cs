/*
 * Writes the open project's door, window and furniture types to a JSON file the user picks.
 * Execute returns Cancelled without writing when no project is open or the save dialog is not
 * confirmed. The furniture list merges the furniture, casework and plumbing fixture categories.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using System.IO;
using System.Windows.Forms;

namespace ZenneLio
{
    public partial class ListFamiliesCommand
    {
        /// <summary>
        /// Saves the door, window and furniture types as the mapping file's family/type pairs.
        /// </summary>
        public Result Execute(ExternalCommandData data, ref string message, ElementSet elements)
        {
            // The ?. gives null when Revit has no active document, and the check below turns that
            // into Cancelled.
            Document doc = data.Application.ActiveUIDocument?.Document;
            if (doc == null)
            {
                TaskDialog.Show("Витрима", "Откройте проект.");
                return Result.Cancelled;
            }

            // The using block disposes the dialog on every path out, the cancel return included.
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = "Семейства проекта";
                dialog.Filter = "Семейства Витримы (*.json)|*.json";
                dialog.FileName = "jalvinia-families.json";
                if (dialog.ShowDialog() != DialogResult.OK) return Result.Cancelled;
                File.WriteAllText(dialog.FileName, JsonConvert.SerializeObject(new
                {
                    doors = Symbols(doc, BuiltInCategory.OST_Doors),
                    windows = Symbols(doc, BuiltInCategory.OST_Windows),
                    furniture = Symbols(doc, BuiltInCategory.OST_Furniture, BuiltInCategory.OST_Casework, BuiltInCategory.OST_PlumbingFixtures)
                }, Formatting.Indented, ExchangeJson.Settings));
                TaskDialog.Show("Витрима", "Семейства записаны в " + dialog.FileName);
            }
            return Result.Succeeded;
        }
    }
}

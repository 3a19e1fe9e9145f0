/*
 * Collects counts of elements made during a plan import, plus a few short notes, and turns them
 * into the multi-line text shown when the import finishes.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenneLio
{
    public class BuildReport
    {
        public int Levels;
        public int Walls;
        public int DoorFamilies;
        public int DoorOpenings;
        public int WindowFamilies;
        public int WindowOpenings;
        public int Rooms;
        public int Slabs;
        public int Furniture;
        public int FurnitureSkipped;
        public readonly List<string> Notes = new List<string>();

        /// <summary>
        /// Blank or whitespace-only text is dropped and kept notes are trimmed. Once twelve notes
        /// are held, further ones are silently ignored, which keeps the summary short even when a
        /// run has many problems.
        /// </summary>
        public void Note(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || Notes.Count >= 12) return;
            Notes.Add(text.Trim());
        }

        public string Summary()
        {
            List<string> lines = new List<string>
            {
                "Уровни: " + Levels,
                "Стены: " + Walls,
                "Двери семействами: " + DoorFamilies,
                "Двери проёмами: " + DoorOpenings,
                "Окна семействами: " + WindowFamilies,
                "Окна проёмами: " + WindowOpenings,
                "Помещения: " + Rooms,
                "Перекрытия: " + Slabs,
                "Мебель: " + Furniture
            };
            // The skipped-furniture line is added only when at least one piece was skipped. Notes
            // then follow the counts in the order they were added.
            if (FurnitureSkipped > 0)
                lines.Add("Мебель без семейства: " + FurnitureSkipped + ". Имена пишутся в jalvinia-mapping.json.");
            lines.AddRange(Notes);
            return string.Join(Environment.NewLine, lines);
        }
    }
}

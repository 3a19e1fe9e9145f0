/*
 * Turns a parsed plan into Revit elements: all levels first, then for each floor its walls, the
 * openings hosted in them, rooms, a slab from the shell outline and furniture, counting each in a
 * BuildReport and noting substitutions. Lengths arrive in metres and are converted to feet for
 * every Revit call. Walls are remembered by file Id only within one floor, so an opening finds its
 * host only among its own floor's walls. Missing mapping entries fall back to the first type, a
 * cut opening or a skipped piece.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenneLio
{
    // Builds the plan in the caller's transaction; nothing is caught, so what Revit refuses rolls
    // the whole import back.
    public static class ModelBuilder
    {
        const double DefaultWallHeightM = 2.7;

        public static BuildReport Build(Document doc, ExchangeFile file, MappingFile mapping)
        {
            BuildReport report = new();
            // Warnings are noted before anything is built, so they lead report.Notes.
            foreach (string warning in Items(file.Warnings)) report.Note(warning);
            Dictionary<string, Level> levels = new();
            // A repeated level Id creates a second level, but the map keeps only the last one.
            foreach (LevelDto level in Items(file.Levels)) levels[level.Id] = MakeLevel(doc, level.Name, level.ElevationM, report);
            // A floor stands on the level with its Id, else on a level of its own.
            foreach (FloorDto floor in Items(file.Floors))
            {
                BuildFloor(doc, floor, Lookup(levels, floor.Id) ?? MakeLevel(doc, floor.Name, floor.ElevationM, report), mapping, report);
            }
            return report;
        }

        static void BuildFloor(Document doc, FloorDto floor, Level level, MappingFile mapping, BuildReport report)
        {
            double z = level.Elevation;
            Dictionary<string, Wall> walls = new();
            foreach (WallDto dto in Items(floor.Walls))
            {
                // An unmapped kind, or a type the project lacks (noted), takes the first wall type.
                string typeName = Lookup(mapping.Walls, dto.Kind);
                // A match that is always true takes the first wall type. With no wall type in the
                // project the wall cannot be made and the build throws.
                WallType type = Find<WallType>(doc, t => t.Name == typeName) ?? Find<WallType>(doc, t => true);
                // Only a named type that fell back is noted; an unmapped kind falls back silently.
                if (typeName != null && type.Name != typeName) report.Note("Нет типа стены «" + typeName + "».");
                // Example: a wall height of 0 and a floor height of 3 give 3 m; both 0 give 2.7 m,
                // passed on as about 8.858 ft.
                double heightM = dto.HeightM > 0 ? dto.HeightM : floor.WallHeightM > 0 ? floor.WallHeightM : DefaultWallHeightM;
                // A repeated wall Id leaves only the later wall as a host.
                walls[dto.Id] = Wall.Create(doc, Line.CreateBound(Point(dto.A, z), Point(dto.B, z)), type.Id, level.Id, Feet(heightM), 0, false, false);
                report.Walls++;
            }

            foreach (OpeningDto dto in Items(floor.Openings))
            {
                Wall host = Lookup(walls, dto.HostWallId);
                if (host == null)
                {
                    report.Note("Проём " + dto.Id + " без стены пропущен.");
                    continue;
                }
                bool door = dto.Kind == "door";
                Line line = (Line)((LocationCurve)host.Location).Curve;
                XYZ at = line.GetEndPoint(0) + line.Direction * Feet(dto.AlongM);
                FamilyMap map = Lookup(mapping.Openings, dto.FamilyKey);
                // OpeningOnly cuts an opening even when the family exists; a null map reaches
                // Symbol and gives null.
                FamilySymbol symbol = map != null && map.OpeningOnly ? null : Symbol(doc, map);
                if (symbol != null)
                {
                    FamilyInstance instance = doc.Create.NewFamilyInstance(at, symbol, host, level, StructuralType.NonStructural);
                    if (!door) instance.get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM).Set(Feet(dto.SillM));
                    (door ? ref report.DoorFamilies : ref report.WindowFamilies)++;
                    continue;
                }
                // Else a plain opening is cut, centred at AlongM, from SillM to SillM + HeightM.
                if (map != null && !map.OpeningOnly) report.Note("Нет семейства «" + map.Family + "», вырезан проём.");
                // Example: a wall along +X starting at x 0, with AlongM 2, WidthM 1.2, SillM 0.9
                // and HeightM 2.1, gives corners at x 1.4, 0.9 m above the level, and x 2.6, 3.0 m
                // above it.
                XYZ half = line.Direction * Feet(dto.WidthM / 2);
                doc.Create.NewOpening(host, at - half + XYZ.BasisZ * Feet(dto.SillM), at + half + XYZ.BasisZ * Feet(dto.SillM + dto.HeightM));
                (door ? ref report.DoorOpenings : ref report.WindowOpenings)++;
            }

            foreach (RoomDto dto in Items(floor.Rooms).Where(r => !r.Outdoor))
            {
                doc.Create.NewRoom(level, new UV(Feet(dto.Point.X), Feet(dto.Point.Y))).Name = dto.Name;
                report.Rooms++;
            }

            List<PointDto> shell = Items(floor.Shell).ToList();
            // Fewer than three points make no slab and add no note.
            if (shell.Count >= 3)
            {
                CurveLoop loop = new();
                // The modulo closes the loop: with four points, the last edge joins point 3 to
                // point 0.
                for (int i = 0; i < shell.Count; i++) loop.Append(Line.CreateBound(Point(shell[i], z), Point(shell[(i + 1) % shell.Count], z)));
                Floor.Create(doc, [loop], Find<FloorType>(doc, t => true).Id, level.Id);
                report.Slabs++;
            }

            foreach (FurnitureDto dto in Items(floor.Furniture))
            {
                // Unmapped keys and families the project lacks are counted as skipped, without a
                // note.
                FamilySymbol symbol = Symbol(doc, Lookup(mapping.Furniture, dto.FamilyKey));
                if (symbol == null)
                {
                    report.FurnitureSkipped++;
                    continue;
                }
                XYZ at = Point(dto.Center, z);
                FamilyInstance instance = doc.Create.NewFamilyInstance(at, symbol, level, StructuralType.NonStructural);
                // The rotation turns about a vertical axis through the placement point; 90°
                // counterclockwise becomes π/2 radians.
                instance.Location.Rotate(Line.CreateBound(at, at + XYZ.BasisZ), dto.RotationCcwDeg * Math.PI / 180);
                report.Furniture++;
            }
        }

        static Level MakeLevel(Document doc, string name, double elevationM, BuildReport report)
        {
            Level level = Level.Create(doc, Feet(elevationM));
            level.Name = name;
            report.Levels++;
            return level;
        }

        // The mapped family's symbol, of its Type where given, activated for placing; else null.
        static FamilySymbol Symbol(Document doc, FamilyMap map)
        {
            // An empty or null Type accepts the first symbol of the family that is found.
            FamilySymbol symbol = map == null ? null : Find<FamilySymbol>(doc, s => s.FamilyName == map.Family && (string.IsNullOrEmpty(map.Type) || s.Name == map.Type));
            // Revit refuses to place an inactive symbol, so it is activated here, inside the
            // caller's transaction.
            if (symbol != null && !symbol.IsActive) symbol.Activate();
            return symbol;
        }

        static T Find<T>(Document doc, Func<T, bool> match) => new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().FirstOrDefault(match);

        // The file and the mapping may omit any list, map or key: each reads as empty.
        static T Lookup<T>(Dictionary<string, T> map, string key) where T : class => map != null && map.TryGetValue(key ?? "", out T value) ? value : null;

        static IEnumerable<T> Items<T>(List<T> list) => list ?? [];

        static XYZ Point(PointDto point, double z) => new(Feet(point.X), Feet(point.Y), z);

        static double Feet(double metres) => metres / 0.3048;
    }
}

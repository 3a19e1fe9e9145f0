/*
 * Runs ModelBuilder and the commands' private static helpers on small projects made with
 * Document.Load, then checks counts, names and positions. Private methods are reached by
 * reflection, and lengths are read back in feet and rounded to six places in metres so that float
 * error cannot fail equality.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using ZenneLio;

public class ZenneLioTests
{
    [Fact]
    public void ImportBuildsThePlanWithItsMapping()
    {
        string plan = Data("plan.json");
        ExchangeFile file = ExchangeJson.Read<ExchangeFile>(File.ReadAllText(plan));
        Document doc = Project();
        BuildReport report = ModelBuilder.Build(doc, file, LoadMapping(plan));

        // Floor 2 has no level of its own, no wall height and a wall type the project lacks.
        Assert.Equal(new[] { 2, 3, 1, 1, 0, 2, 1, 1, 1, 1 }, Counts(report));
        Assert.Equal(4, report.Notes.Count);
        Assert.Equal("Крыша", report.Notes[0]);
        Wall[] walls = Elements<Wall>(doc);
        // Inner is a fallback: the third wall's mapped type is missing, so the first wall type
        // that Project loads is used.
        Assert.Equal(new[] { "Outer", "Outer", "Inner" }, walls.Select(w => w.Name));
        Assert.Equal(new[] { 3, 3, 2.7 }, walls.Select(w => Metres(w.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble())));
        Assert.Equal(6, Metres(((LocationCurve)walls[0].Location).Curve.GetEndPoint(1).X));
        // Index 1 is the level MakeLevel made for floor 2, after the file's own levels.
        Assert.Equal(3, Metres(Elements<Level>(doc)[1].Elevation));
        FamilyInstance[] placed = Elements<FamilyInstance>(doc);
        Assert.Same(walls[0], placed[0].Host);
        // π/2 comes from a RotationCcwDeg of 90 through ModelBuilder's degree conversion.
        Assert.Equal(Math.PI / 2, ((LocationPoint)placed[1].Location).Rotation, 6);
        // The lower corner comes first, then the upper: a 0.9 m sill and a 2.1 m top give a 1.2 m
        // height, and X falling from 3.75 to 2.25 shows a wall running toward −X with a 1.5 m
        // opening centred at 3.
        Assert.Equal(new[] { 3.75, 4, 0.9, 2.25, 4, 2.1 }, Elements<Opening>(doc)[0].BoundaryRect.SelectMany(p => new[] { p.X, p.Y, p.Z }).Select(Metres));

        // Without a mapping every family is missing: openings are cut, furniture is skipped.
        Assert.Equal(new[] { 2, 3, 0, 2, 0, 2, 1, 1, 0, 2 }, Counts(ModelBuilder.Build(Project(), file, new MappingFile())));
    }

    [Fact]
    public void LoadMappingSkipsANullMappingForThePlansOwn()
    {
        Assert.Equal("plan", LoadMapping(Data("fallback/plan.json")).Walls["k"]);
    }

    [Fact]
    public void SymbolsListsTheAskedCategoriesSortedAsFamilyTypePairs()
    {
        // The Tag row names no BuiltInCategory, so Load gives it no category and it must not be
        // listed; the Door pair comes from Project's base rows.
        Document doc = Project("OST_Windows;Window;B", "OST_Windows;Window;A", "Tag;Tag;A");
        // The categories go in as one array, since reflection's Invoke does not expand a params
        // parameter.
        object pairs = Call(typeof(ListFamiliesCommand), "Symbols", doc, new[] { BuiltInCategory.OST_Windows, BuiltInCategory.OST_Doors });
        Assert.Equal("[{'family':'Door','type':'900'},{'family':'Window','type':'A'},{'family':'Window','type':'B'}]", JsonConvert.SerializeObject(pairs).Replace('"', '\''));
    }

    // The test mapping names the second wall type, not the first.
    static Document Project(params string[] more) => Document.Load(new[] { "OST_Walls;;Inner", "OST_Walls;;Outer", "OST_Floors;;", "OST_Doors;Door;900", "OST_Furniture;Sofa;" }.Concat(more).ToArray());

    static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../..", name);

    static MappingFile LoadMapping(string plan) => (MappingFile)Call(typeof(ImportJalviniaCommand), "LoadMapping", plan);

    static object Call(Type type, string name, params object[] args) => type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

    static T[] Elements<T>(Document doc) => new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToArray();

    static double Metres(double feet) => Math.Round(feet * 0.3048, 6);

    static int[] Counts(BuildReport r) => [r.Levels, r.Walls, r.DoorFamilies, r.DoorOpenings, r.WindowFamilies, r.WindowOpenings, r.Rooms, r.Slabs, r.Furniture, r.FurnitureSkipped];
}

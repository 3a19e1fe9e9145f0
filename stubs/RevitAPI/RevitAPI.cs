// Stand-in for Revit's RevitAPI.dll and RevitAPIUI.dll (Revit doesn't run here): only the members
// ZenneLio calls, under Revit's names; a Document holds its elements in memory.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Runtime.CompilerServices
{
    static class IsExternalInit { }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded, Cancelled }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIApplication
    {
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class UIDocument
    {
        public Document Document { get; set; }
    }

    // Writes to the console instead of showing a dialog.
    public class TaskDialog(string title)
    {
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public static void Show(string title, string mainInstruction) => Console.WriteLine("[" + title + "] " + mainInstruction);
        public void Show() => Show(title, MainInstruction + Environment.NewLine + MainContent);
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element { }
}

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        internal DB.Document Owner;
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType) => NewFamilyInstance(location, symbol, null, level, structuralType);
        public Opening NewOpening(Wall wall, XYZ pntStart, XYZ pntEnd) => Owner.Add(new Opening { BoundaryRect = [pntStart, pntEnd], Shape = "in " + wall.Id + " " + pntStart + " " + pntEnd });
        public Room NewRoom(Level level, UV point) => Owner.Add(new Room { LevelId = level.Id, Location = new LocationPoint { Point = new(point.U, point.V, level.Elevation) } });

        // Refuses an inactive symbol, as Revit does.
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType) => symbol.IsActive
            ? Owner.Add(new FamilyInstance { Name = symbol.Name, Host = host, LevelId = level.Id, Location = new LocationPoint { Point = location } })
            : throw new InvalidOperationException("The symbol is not active.");
    }
}

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory { OST_Doors, OST_Windows, OST_Furniture, OST_Casework, OST_PlumbingFixtures }
    public enum BuiltInParameter { INSTANCE_SILL_HEIGHT_PARAM, WALL_USER_HEIGHT_PARAM }
    public enum TransactionStatus { Uninitialized, Started, Committed, RolledBack }

    public class ElementSet { }

    public record ElementId(long Value)
    {
        /// <summary>
        /// Category ids here run -1, -2, … in enum order, unlike the fixed negative values Revit
        /// gives its built-in categories.
        /// </summary>
        public ElementId(BuiltInCategory id) : this(-1 - (long)id) { }
        public override string ToString() => Value.ToString();
    }

    public record Category(ElementId Id);

    public class Parameter
    {
        public double Value;
        public double AsDouble() => Value;
        public bool Set(double value) => (Value = value) == value;
    }

    public class Document
    {
        internal readonly List<Element> Elements = [];
        public Document() => Create = new Creation.Document { Owner = this };
        public Creation.Document Create { get; }
        public bool IsFamilyDocument { get; }
        /// <summary>
        /// This throws when no element has the id, where Revit's GetElement returns null.
        /// </summary>
        public Element GetElement(ElementId id) => Elements.First(e => e.Id == id);

        /// <summary>
        /// Elements are accepted with no open transaction, where Revit refuses changes to a
        /// document outside a started transaction.
        /// </summary>
        internal T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(Elements.Count + 1);
            Elements.Add(element);
            return element;
        }

        // The stand-in's own: loads "category;family;type" lines, an unknown category as none.
        public static Document Load(params string[] types)
        {
            Document document = new();
            foreach (string[] type in types.Select(line => line.Split(';')))
            {
                ElementType loaded = document.Add<ElementType>(type[0] == "OST_Walls" ? new WallType() : type[0] == "OST_Floors" ? new FloorType() : new FamilySymbol());
                loaded.Category = Enum.TryParse(type[0], out BuiltInCategory category) ? new Category(new ElementId(category)) : null;
                (loaded.FamilyName, loaded.Name) = (type[1], type[2]);
            }
            return document;
        }
    }

    // RollBack, or Dispose while started, drops what was made since Start.
    public class Transaction(Document document, string name) : IDisposable
    {
        int start;
        TransactionStatus status;
        public TransactionStatus GetStatus() => status;
        public TransactionStatus Commit() => status = TransactionStatus.Committed;

        public TransactionStatus Start()
        {
            start = document.Elements.Count;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus RollBack()
        {
            // Only elements added since Start are removed; changes to older ones, such as an
            // activated symbol or a new name, stay, where Revit's rollback undoes them too.
            document.Elements.RemoveRange(start, document.Elements.Count - start);
            return status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }
    }

    public class FilteredElementCollector : List<Element>
    {
        public FilteredElementCollector(Document document) : base(document.Elements) { }

        public FilteredElementCollector OfClass(Type type)
        {
            RemoveAll(e => !type.IsInstanceOfType(e));
            return this;
        }
    }

    // Prints one line of values, lengths in feet.
    public class Element
    {
        readonly Dictionary<BuiltInParameter, Parameter> parameters = new();
        internal object Shape;
        public ElementId Id { get; internal set; }
        public string Name { get; set; }
        public Category Category { get; internal set; }
        public ElementId LevelId { get; internal set; }
        public Location Location { get; internal set; }
        /// <summary>
        /// A parameter is made and stored for any id asked, where Revit returns null for a
        /// parameter the element lacks.
        /// </summary>
        public Parameter get_Parameter(BuiltInParameter parameterId) => parameters.TryGetValue(parameterId, out Parameter found) ? found : parameters[parameterId] = new();
        public override string ToString() => string.Join(" ", new object[] { Id, GetType().Name, Name, LevelId, Location, Shape }.Concat(parameters.Select(p => p.Key + " " + p.Value.Value)));
    }

    public class ElementType : Element
    {
        public string FamilyName { get; internal set; }
    }

    public class WallType : ElementType { }

    public class FloorType : ElementType { }

    public class FamilySymbol : ElementType
    {
        public bool IsActive { get; private set; }
        public void Activate() => IsActive = true;
    }

    public class Level : Element
    {
        public double Elevation { get; private set; }
        public static Level Create(Document document, double elevation) => document.Add(new Level { Elevation = elevation, Shape = elevation });
    }

    public class Wall : Element
    {
        /// <summary>
        /// Offset, flip and structural are ignored here; Revit applies them.
        /// </summary>
        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
        {
            Wall wall = document.Add(new Wall { Name = document.GetElement(wallTypeId).Name, LevelId = levelId, Location = new LocationCurve { Curve = curve } });
            wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Set(height);
            return wall;
        }
    }

    public class Floor : Element
    {
        /// <summary>
        /// Only the first loop is recorded, as its start points, and no closure is checked, where
        /// Revit uses every loop and refuses an open one.
        /// </summary>
        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId)
            => document.Add(new Floor { Name = document.GetElement(floorTypeId).Name, LevelId = levelId, Shape = string.Join(" ", profile[0].Select(c => c.GetEndPoint(0))) });
    }

    public class FamilyInstance : Element
    {
        public Element Host { get; internal set; }
    }

    public class Opening : Element
    {
        public IList<XYZ> BoundaryRect { get; internal set; }
    }

    public class Location
    {
        /// <summary>
        /// LocationCurve inherits this and does not turn, where Revit's LocationCurve.Rotate moves
        /// the curve.
        /// </summary>
        public virtual bool Rotate(Line axis, double angle) => false;
    }

    // Turns about its own point: the add-in's axis stands there.
    public class LocationPoint : Location
    {
        public XYZ Point { get; internal set; }
        public double Rotation { get; private set; }
        public override bool Rotate(Line axis, double angle) => (Rotation += angle) == Rotation;
        public override string ToString() => Point + " rotation " + Rotation;
    }

    public class LocationCurve : Location
    {
        public Curve Curve { get; internal set; }
        public override string ToString() => Curve.GetEndPoint(0) + " " + Curve.GetEndPoint(1);
    }

    public class Curve
    {
        internal XYZ[] Ends;
        public XYZ GetEndPoint(int index) => Ends[index];
    }

    // CreateBound refuses ends that nearly coincide, as Revit does.
    public class Line : Curve
    {
        public XYZ Direction => (Ends[1] - Ends[0]) * (1 / Ends[1].DistanceTo(Ends[0]));
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => endpoint1.DistanceTo(endpoint2) < 1 / 256.0 ? throw new ArgumentException("Curve length is too small.") : new Line { Ends = [endpoint1, endpoint2] };
    }

    public class CurveLoop : List<Curve>
    {
        public void Append(Curve curve) => Add(curve);
    }

    public record UV(double U, double V);

    public record XYZ(double X, double Y, double Z)
    {
        public static XYZ BasisZ { get; } = new(0, 0, 1);
        public double DistanceTo(XYZ source) => Math.Sqrt(Math.Pow(X - source.X, 2) + Math.Pow(Y - source.Y, 2) + Math.Pow(Z - source.Z, 2));
        public static XYZ operator +(XYZ left, XYZ right) => new(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        public static XYZ operator -(XYZ left, XYZ right) => left + right * -1;
        public static XYZ operator *(XYZ left, double value) => new(left.X * value, left.Y * value, left.Z * value);
        public override string ToString() => $"({X:0.###}, {Y:0.###}, {Z:0.###})";
    }
}

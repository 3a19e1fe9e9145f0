/*
 * Holds the plain property classes that the plan JSON and the family mapping JSON are deserialized
 * into. A plan file holds levels and floors, and each floor carries its shell points, walls,
 * openings, rooms and furniture, with every point an X/Y pair in metres. The reader's shared
 * settings ignore unknown keys and skip JSON nulls, so an absent key leaves a list or object null
 * and a number zero.
 */
using System.Collections.Generic;

namespace ZenneLio
{
    /// <summary>
    /// Wire shape of the plan exchange JSON file. Lengths in metres.
    /// </summary>
    public class ExchangeFile
    {
        public string Format { get; set; }
        /// <summary>
        /// The importer accepts only 1. Any other value is refused, including a missing key, which
        /// reads as 0.
        /// </summary>
        public int Version { get; set; }
        public List<LevelDto> Levels { get; set; }
        public List<FloorDto> Floors { get; set; }
        /// <summary>
        /// This is a single object rather than a list. It stays null when the file has no roof key.
        /// </summary>
        public RoofDto Roof { get; set; }
        public List<string> Warnings { get; set; }
    }

    public class LevelDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public double ElevationM { get; set; }
    }

    public class FloorDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public double ElevationM { get; set; }
        public double WallHeightM { get; set; }
        public double SlabM { get; set; }
        public List<PointDto> Shell { get; set; }
        public List<WallDto> Walls { get; set; }
        public List<OpeningDto> Openings { get; set; }
        public List<RoomDto> Rooms { get; set; }
        public List<FurnitureDto> Furniture { get; set; }
    }

    public class PointDto
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class WallDto
    {
        public string Id { get; set; }
        public string Kind { get; set; }
        public double ThicknessM { get; set; }
        public double HeightM { get; set; }
        public PointDto A { get; set; }
        public PointDto B { get; set; }
    }

    public class OpeningDto
    {
        public string Id { get; set; }
        public string HostWallId { get; set; }
        public string Kind { get; set; }
        public string FamilyKey { get; set; }
        public PointDto Center { get; set; }
        public double AlongM { get; set; }
        public double WidthM { get; set; }
        public double HeightM { get; set; }
        public double SillM { get; set; }
        public string Style { get; set; }
        public string Hinge { get; set; }
        /// <summary>
        /// Nullable, so an opening without a swing key stays null instead of becoming 0.
        /// </summary>
        public int? Swing { get; set; }
        public string Glazing { get; set; }
    }

    public class RoomDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Outdoor { get; set; }
        public PointDto Point { get; set; }
    }

    public class FurnitureDto
    {
        public string Id { get; set; }
        public string CatalogId { get; set; }
        public string Label { get; set; }
        public string FamilyKey { get; set; }
        public PointDto Center { get; set; }
        public double RotationCcwDeg { get; set; }
    }

    public class RoofDto
    {
        public string Kind { get; set; }
        public string Bearing { get; set; }
    }

    /// <summary>
    /// LoadMapping fills this from the first candidate file that parses. When none does, it returns
    /// an empty instance whose three dictionaries are all null.
    /// </summary>
    public class MappingFile
    {
        public Dictionary<string, string> Walls { get; set; }
        public Dictionary<string, FamilyMap> Openings { get; set; }
        public Dictionary<string, FamilyMap> Furniture { get; set; }
    }

    public class FamilyMap
    {
        public string Family { get; set; }
        public string Type { get; set; }
        public bool OpeningOnly { get; set; }
    }
}

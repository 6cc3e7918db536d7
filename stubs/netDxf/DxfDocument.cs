// This project's stand-in for the netDxf library: it reads an ASCII DXF file's version and the
// entities of its ENTITIES section that src/ calls, and nothing else.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using netDxf.Entities;
using netDxf.Header;

namespace netDxf
{
    /// <summary>The colour index of an entity, group 62; 256 means by layer.</summary>
    public class AciColor
    {
        public AciColor(short index)
        {
            Index = index;
        }

        public short Index { get; }
    }

    /// <summary>The entities of a drawing, by type.</summary>
    public class DrawingEntities
    {
        public List<Line> Lines { get; } = new List<Line>();
        public List<Circle> Circles { get; } = new List<Circle>();
        public List<Arc> Arcs { get; } = new List<Arc>();
        public List<Spline> Splines { get; } = new List<Spline>();
        public List<Polyline2D> Polylines2D { get; } = new List<Polyline2D>();
        public List<Polyline3D> Polylines3D { get; } = new List<Polyline3D>();
    }

    public class DxfDocument
    {
        public DrawingEntities Entities { get; } = new DrawingEntities();

        /// <summary>
        /// Reads $ACADVER from the header. Unknown when it is absent, not a known release, or the
        /// file is binary.
        /// </summary>
        public static DxfVersion CheckDxfFileVersion(string file, out bool isBinary)
        {
            isBinary = File.ReadLines(file).FirstOrDefault()?.StartsWith("AutoCAD Binary DXF") == true;
            if (isBinary)
                return DxfVersion.Unknown;
            List<(int Code, string Value)> pairs = ReadPairs(file, out _);
            int at = pairs.FindIndex(p => p.Code == 9 && p.Value == "$ACADVER");
            if (at < 0 || at + 1 == pairs.Count)
                return DxfVersion.Unknown;
            string name = pairs[at + 1].Value;
            return Enum.TryParse(name, out DxfVersion version) && Enum.GetName(version) == name ? version : DxfVersion.Unknown;
        }

        public static DxfDocument Load(string file) => Load(file, null);

        /// <summary>
        /// Returns null when the file is not made of group-code and value line pairs. This
        /// stand-in reads no outside files, so the support folders are not used.
        /// </summary>
        public static DxfDocument Load(string file, IEnumerable<string> supportFolders)
        {
            List<(int Code, string Value)> pairs = ReadPairs(file, out bool complete);
            if (!complete)
                return null;
            // Cuts the ENTITIES section into records, one for each 0 group.
            List<Groups> records = new List<Groups>();
            bool inEntities = false;
            for (int i = 0; i < pairs.Count; i++)
            {
                if (pairs[i] == (0, "SECTION"))
                {
                    inEntities = i + 1 < pairs.Count && pairs[i + 1] == (2, "ENTITIES");
                    i++;
                }
                else if (inEntities && pairs[i] == (0, "ENDSEC"))
                    inEntities = false;
                else if (inEntities && pairs[i].Code == 0)
                    records.Add(new Groups(pairs[i].Value));
                else if (inEntities && records.Count > 0)
                    records[^1].Add(pairs[i]);
            }
            DxfDocument doc = new DxfDocument();
            for (int i = 0; i < records.Count; i++)
            {
                Groups record = records[i];
                switch (record.Type)
                {
                    case "LINE":
                        doc.Entities.Lines.Add(new Line(record));
                        break;
                    case "CIRCLE":
                        doc.Entities.Circles.Add(new Circle(record));
                        break;
                    case "ARC":
                        doc.Entities.Arcs.Add(new Arc(record));
                        break;
                    case "SPLINE":
                        doc.Entities.Splines.Add(new Spline(record));
                        break;
                    case "LWPOLYLINE":
                        doc.Entities.Polylines2D.Add(new Polyline2D(record));
                        break;
                    case "POLYLINE":
                        // Its VERTEX records follow it, up to SEQEND. Only a 3D polyline (flag 8)
                        // is kept.
                        List<Groups> vertexes = new List<Groups>();
                        while (i + 1 < records.Count && records[i + 1].Type == "VERTEX")
                            vertexes.Add(records[++i]);
                        if (((int)record.Real(70, 0) & 8) != 0)
                            doc.Entities.Polylines3D.Add(new Polyline3D(vertexes, record));
                        break;
                }
            }
            return doc;
        }

        /// <summary>
        /// Reads the file as (group code, value) line pairs up to 0/EOF. complete is false, and
        /// the pairs read so far are returned, when a code line is not an integer or its value
        /// line is missing.
        /// </summary>
        private static List<(int Code, string Value)> ReadPairs(string file, out bool complete)
        {
            List<(int Code, string Value)> pairs = new List<(int Code, string Value)>();
            string[] lines = File.ReadAllLines(file);
            for (int i = 0; i < lines.Length; i += 2)
            {
                if (i + 1 == lines.Length || !int.TryParse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
                {
                    complete = false;
                    return pairs;
                }
                string value = lines[i + 1].Trim();
                if (code == 0 && value == "EOF")
                    break;
                pairs.Add((code, value));
            }
            complete = true;
            return pairs;
        }
    }

    /// <summary>The group codes and values of one entity, without its leading 0 group.</summary>
    internal class Groups : List<(int Code, string Value)>
    {
        public Groups(string type)
        {
            Type = type;
        }

        public string Type { get; }

        public static double Parse(string value) => double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);

        /// <summary>The first value of the code, or absent when there is none.</summary>
        public double Real(int code, double absent)
        {
            foreach ((int c, string value) in this)
                if (c == code)
                    return Parse(value);
            return absent;
        }

        public List<double> Reals(int code) => this.Where(p => p.Code == code).Select(p => Parse(p.Value)).ToList();

        /// <summary>
        /// The points of the codes code, code + 10 and code + 20, in order: each code group starts a
        /// point, and the other two set its Y and Z.
        /// </summary>
        public List<Vector3> Points(int code)
        {
            List<Vector3> points = new List<Vector3>();
            foreach ((int c, string value) in this)
            {
                if (c == code)
                    points.Add(new Vector3(Parse(value), 0, 0));
                else if (points.Count > 0 && (c == code + 10 || c == code + 20))
                {
                    Vector3 last = points[^1];
                    if (c == code + 10)
                        last.Y = Parse(value);
                    else
                        last.Z = Parse(value);
                    points[^1] = last;
                }
            }
            return points;
        }

        public Vector3? Point(int code)
        {
            List<Vector3> points = Points(code);
            return points.Count > 0 ? points[0] : null;
        }
    }
}

namespace netDxf.Header
{
    /// <summary>The releases by their $ACADVER code, oldest first.</summary>
    public enum DxfVersion
    {
        Unknown = 0,
        AC1009,
        AC1012,
        AC1014,
        AC1015,
        AC1018,
        AC1021,
        AC1024,
        AC1027,
        AC1032,
    }
}

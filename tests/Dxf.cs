/*
 * Builds small DXF drawings as text and reads them through GetDxfEntities. G puts each code and
 * value on a line of its own, Line and Arc build records in the XY plane, and File wraps a body in
 * a HEADER with $ACADVER plus an ENTITIES section, then writes it to a temporary file. Read goes
 * through File, asserts return code 1 with 0.01 as deta and the given eps, and deletes the file
 * afterwards. Code returns the raw code, with GetDxfEntities' default deta and eps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Garretor.DXFParser;
using netDxf;

namespace DXFParser.Tests
{
    /// <summary>Writes small DXF drawings to temporary files and reads them back.</summary>
    internal static class Dxf
    {
        /// <summary>The lines of alternating group codes and values.</summary>
        public static string G(params object[] pairs) => string.Join("\n", pairs.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture))) + "\n";

        public static string Line(double x1, double y1, double x2, double y2) => G(0, "LINE", 10, x1, 20, y1, 30, 0, 11, x2, 21, y2, 31, 0);

        /// <summary>
        /// Angles are in degrees, and a DXF arc runs counterclockwise from group 50 to group 51.
        /// </summary>
        public static string Arc(double cx, double cy, double r, double start, double end) => G(0, "ARC", 10, cx, 20, cy, 30, 0, 40, r, 50, start, 51, end);

        /// <summary>A file with the given version in its header and the given ENTITIES body.</summary>
        public static string File(string entities, string version = "AC1018")
        {
            // GetTempFileName creates an empty file, which the next line overwrites; only Read
            // deletes it again.
            string path = Path.GetTempFileName();
            // The version goes into $ACADVER; ErrorCodes expects -1 when AC1015 replaces the
            // default AC1018.
            System.IO.File.WriteAllText(path, G(0, "SECTION", 2, "HEADER", 9, "$ACADVER", 1, version, 0, "ENDSEC", 0, "SECTION", 2, "ENTITIES") + entities + G(0, "ENDSEC", 0, "EOF"));
            return path;
        }

        public static int Code(string path)
        {
            List<DXFWork.DXFEntityArea> areas = new List<DXFWork.DXFEntityArea>();
            // No deta or eps is passed, so GetDxfEntities runs with its defaults, and the areas
            // are thrown away.
            return DXFWork.GetDxfEntities(path, ref areas);
        }

        public static List<DXFWork.DXFEntityArea> Read(string entities, double eps = 0.001)
        {
            string path = File(entities);
            List<DXFWork.DXFEntityArea> areas = new List<DXFWork.DXFEntityArea>();
            try
            {
                // The assert sits inside try so that the temporary file is deleted even when the
                // code is not 1.
                Assert.Equal(1, DXFWork.GetDxfEntities(path, ref areas, 0.01, eps));
            }
            finally
            {
                System.IO.File.Delete(path);
            }
            return areas;
        }

        /// <summary>
        /// Passes only when the distance is strictly below the tolerance; the message prints both
        /// points with Vector3's invariant ToString.
        /// </summary>
        public static void Near(Vector3 expected, Vector3 actual, double tolerance = 1e-9) =>
            Assert.True((expected - actual).Modulus() < tolerance, $"expected {expected}, got {actual}");
    }
}

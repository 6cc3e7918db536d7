/*
 * Reads one drawing per test through Dxf.Read, which asserts return code 1, and checks the pieces
 * GetDxfEntities builds for each kind of record. The records are lines chained into a closed area,
 * circles, arcs, rational and fit-point splines, 3D polylines, and LWPOLYLINEs with bulges and a
 * closing segment. The last tests check the return codes for a missing file, an AC1015 header and
 * a broken body, and the text that DXFEntityArea.ToString gives.
 */
using System;
using System.IO;
using System.Linq;
using Garretor.DXFParser;
using netDxf;
using static DXFParser.Tests.Dxf;

namespace DXFParser.Tests
{
    /// <summary>Each kind of entity read through DXFWork.GetDxfEntities.</summary>
    public class ReadTests
    {
        [Fact]
        public void SquareOfLinesIsOneClosedAreaOfFourLines()
        {
            // Each line starts where the one before ends, and the last ends at (0,0), where the
            // first starts.
            var areas = Read(Line(0, 0, 1, 0) + Line(1, 0, 1, 1) + Line(1, 1, 0, 1) + Line(0, 1, 0, 0));

            var area = Assert.Single(areas);
            Assert.True(area.IsClose);
            Assert.Equal(4, area.Entities.Count);
            Assert.All(area.Entities, e => Assert.Equal(DXFWork.Type.line, e.type));
        }

        [Fact]
        public void CircleGivesThreePointsAtItsRadius()
        {
            // Centre (5,5,0) and radius 2: the piece keeps both, and all three points must be 2
            // from the centre to 9 decimals.
            var piece = Assert.Single(Assert.Single(Read(G(0, "CIRCLE", 10, 5, 20, 5, 30, 0, 40, 2))).Entities);

            Assert.Equal(DXFWork.Type.circle, piece.type);
            Assert.Equal(new Vector3(5, 5, 0), piece.center);
            Assert.Equal(2, piece.radius);
            Assert.Equal(3, piece.points.Count);
            Assert.All(piece.points, p => Assert.Equal(2, (p - new Vector3(5, 5, 0)).Modulus(), 9));
        }

        [Fact]
        public void ArcGivesItsStartMiddleAndEnd()
        {
            // Radius 2 from 0 to 90 degrees gives start (2,0), end (0,2), and a middle at 45
            // degrees, (sqrt 2, sqrt 2).
            var piece = Assert.Single(Assert.Single(Read(Arc(0, 0, 2, 0, 90))).Entities);

            Assert.Equal(DXFWork.Type.arc, piece.type);
            Assert.Equal(new Vector3(0, 0, 0), piece.center);
            Assert.Equal(2, piece.radius);
            Near(new Vector3(Math.Sqrt(2), Math.Sqrt(2), 0), piece.points[1]);
            // The ends are sorted by X because the piece may come back in either direction.
            var ends = new[] { piece.points[0], piece.points[2] }.OrderBy(p => p.X).ToArray();
            Near(new Vector3(0, 2, 0), ends[0]);
            Near(new Vector3(2, 0, 0), ends[1]);
        }

        [Fact]
        public void RationalSplineByControlPointsStaysOnItsCircle()
        {
            // Degree 2 with knots 0,0,0,1,1,1 makes one span; control points (1,0), (1,1) and
            // (0,1), with the middle weight about cos 45 degrees, give a quarter of the unit
            // circle. The weight 0.7071 is rounded, which is why the check allows only 3 decimals.
            var spline = G(0, "SPLINE", 71, 2, 40, 0, 40, 0, 40, 0, 40, 1, 40, 1, 40, 1,
                10, 1, 20, 0, 30, 0, 41, 1, 10, 1, 20, 1, 30, 0, 41, 0.7071, 10, 0, 20, 1, 30, 0, 41, 1);

            var piece = Assert.Single(Assert.Single(Read(spline)).Entities);

            Assert.Equal(DXFWork.Type.spline, piece.type);
            // More than 50 samples are expected along the quarter circle, and each must lie 1 from
            // the origin.
            Assert.True(piece.points.Count > 50);
            Assert.All(piece.points, p => Assert.Equal(1, p.Modulus(), 3));
        }

        [Fact]
        public void SplineByFitPointsRunsThroughThem()
        {
            // The fit points lie at Z 1; groups 12 and 13 are the start and end tangents (1, 0.5,
            // 0) and (1, 0.3, 0), and with fit points present the stub sets CreationMethod to
            // FitPoints.
            var fit = new[] { new Vector3(0, 0, 1), new Vector3(1, 0.5, 1), new Vector3(2, 0.5, 1), new Vector3(3, 0, 1), new Vector3(4, 0.3, 1) };
            var spline = G(0, "SPLINE", 71, 3, 12, 1, 22, 0.5, 32, 0, 13, 1, 23, 0.3, 33, 0)
                + string.Concat(fit.Select(p => G(11, p.X, 21, p.Y, 31, p.Z)));

            var points = Assert.Single(Assert.Single(Read(spline)).Entities).points;

            // The ends must match the first and last fit points to 1e-6, while each inner fit
            // point needs only some sample within 0.002 of it.
            Near(fit[0], points[0], 1e-6);
            Near(fit[^1], points[^1], 1e-6);
            Assert.All(fit, f => Assert.True(points.Min(p => (p - f).Modulus()) < 0.002, $"no sample near {f}"));
        }

        [Fact]
        public void Polyline3DIsOnePieceWithItsVertices()
        {
            // Flag 70 = 8 marks a 3D polyline, the only kind of POLYLINE the stub keeps, and its
            // three VERTEX records run up to SEQEND.
            var polyline = G(0, "POLYLINE", 66, 1, 70, 8, 0, "VERTEX", 10, 0, 20, 0, 30, 0, 0, "VERTEX", 10, 1, 20, 2, 30, 3,
                0, "VERTEX", 10, 2, 20, 0, 30, 5, 0, "SEQEND");

            var piece = Assert.Single(Assert.Single(Read(polyline)).Entities);

            Assert.Equal(DXFWork.Type.ployline, piece.type);
            // The vertices must come back unchanged and in their order as the piece's points.
            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 2, 3), new Vector3(2, 0, 5) }, piece.points);
        }

        [Fact]
        public void OpenLwPolylineGivesALineAndAnArcOnTheBulgeSide()
        {
            // A bulge of 1 is a half circle turning left from (2,0) to (2,2), through (3,1).
            var polyline = G(0, "LWPOLYLINE", 90, 3, 70, 0, 10, 0, 20, 0, 10, 2, 20, 0, 42, 1, 10, 2, 20, 2);

            // The pieces are gathered from every area, so the test does not depend on whether the
            // line and the arc share one.
            var pieces = Read(polyline).SelectMany(a => a.Entities).ToList();

            Assert.Equal(new[] { DXFWork.Type.line, DXFWork.Type.arc }, pieces.Select(p => p.type).OrderBy(t => t));
            // The middle of the arc's three points must be (3,1), which tells the bulge side
            // apart: a bulge to the other side would put it at (1,1).
            Near(new Vector3(3, 1, 0), pieces.Single(p => p.type == DXFWork.Type.arc).points[1]);
        }

        [Fact]
        public void ClosedLwPolylineGetsItsClosingSegment()
        {
            // Flag 70 = 1 closes the four vertices, so the segment from (0,1) back to (0,0) is the
            // fourth line.
            var rectangle = G(0, "LWPOLYLINE", 90, 4, 70, 1, 10, 0, 20, 0, 10, 2, 20, 0, 10, 2, 20, 1, 10, 0, 20, 1);

            var area = Assert.Single(Read(rectangle));
            Assert.True(area.IsClose);
            Assert.Equal(4, area.Entities.Count);
            Assert.All(area.Entities, e => Assert.Equal(DXFWork.Type.line, e.type));

            // The added 42 follows the last 10, so the stub gives bulge 0.5 to the fourth vertex,
            // and only the closing segment turns into an arc.
            var pieces = Assert.Single(Read(rectangle + G(42, 0.5))).Entities;
            Assert.Equal(4, pieces.Count);
            Assert.Equal(DXFWork.Type.arc, Assert.Single(pieces, e => e.type != DXFWork.Type.line).type);
        }

        [Fact]
        public void ErrorCodes()
        {
            // A fresh GUID name in the temp folder names no existing file, so code 0 is expected.
            Assert.Equal(0, Code(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dxf")));
            // The same kind of body under AC1015 instead of AC1018 is expected to give -1.
            Assert.Equal(-1, Code(File(Line(0, 0, 1, 0), "AC1015")));
            // The text lands on a group-code line, so the stub's reader stops incomplete and Load
            // returns null; the expected code is -2.
            Assert.Equal(-2, Code(File("not a group code\n")));
        }

        [Fact]
        public void AreaDescribesEachPieceOnALine()
        {
            // Two lines meeting at (1,0) make one open area of two pieces.
            var text = Assert.Single(Read(Line(0, 0, 1, 0) + Line(1, 0, 1, 1))).ToString();

            var lines = text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.All(lines, l => Assert.StartsWith("line: (", l));
            // Vector3.ToString prints (x, y, z) in the invariant culture, so the far end shows as
            // (1, 1, 0).
            Assert.Contains("(1, 1, 0)", text);
        }
    }
}

/*
 * Calls the Functions helpers directly with small inputs whose answers can be worked out by hand.
 * The inputs cover knot vectors from chord lengths, from their square roots and from equal
 * spacing, and the knot span that holds a parameter. They also cover the length of a straight
 * B-spline, the sampling of a bulged segment, and the three points of an arc that crosses 0
 * degrees, read through DxfDocument.Load.
 */
using System;
using System.Collections.Generic;
using Garretor.DXFParser;
using netDxf;
using netDxf.Entities;
using static DXFParser.Tests.Dxf;

namespace DXFParser.Tests
{
    /// <summary>The rules of Functions that the reading rests on.</summary>
    public class FunctionsTests
    {
        /// <summary>
        /// Points on the X axis, so each chord is just the difference of two xs.
        /// </summary>
        private static List<Vector3> Points(params double[] xs)
        {
            List<Vector3> points = new List<Vector3>();
            foreach (double x in xs)
                points.Add(new Vector3(x, 0, 0));
            return points;
        }

        [Fact]
        public void KnotVectorsOfTheThreeParameterizations()
        {
            // Chords of 1 and 3 for the chord rule, 1 and 4 for the centripetal rule.
            Assert.Equal(new double[] { 0, 0, 0, 0, 0.25, 1, 1, 1, 1 }, Functions.GetKnotsByChordLength(Points(0, 1, 4), 3));
            // Points 0, 1, 5 give chords 1 and 4, with square roots 1 and 2, so the interior knot
            // at index 4, after the four zeros, is 1 / (1 + 2) = 1/3.
            Assert.Equal(1.0 / 3, Functions.GetKnotsCentripetalMthod(Points(0, 1, 5), 3)[4], 12);
            // Equal spacing ignores the chords 1 and 3, so the one interior knot is 0.5.
            Assert.Equal(new double[] { 0, 0, 0, 0, 0.5, 1, 1, 1, 1 }, Functions.GetKnotsByEquidistantMethod(Points(0, 1, 4), 3));
        }

        [Fact]
        public void SpanIndexInsideTheRangeAndAtTheLastKnot()
        {
            double[] knots = { 0, 0, 0, 0, 0.5, 1, 1, 1, 1 };

            // 0.2 lies in [0, 0.5), the span that starts at index 3, the last of the four zero
            // knots.
            Assert.Equal(3, Functions.SpanIndex(knots, 0.2));
            // A parameter equal to an interior knot belongs to the span that starts there.
            Assert.Equal(4, Functions.SpanIndex(knots, 0.5));
            // At the last knot, 1, the span is still 4, the last non-empty one, and not the index
            // of a trailing 1.
            Assert.Equal(4, Functions.SpanIndex(knots, 1));
        }

        [Fact]
        public void LengthOfASplineOverSeveralKnotSpans()
        {
            // Collinear control points one apart: the curve runs straight from the first to the last.
            double[,] controlPoints = { { 0, 0, 0 }, { 1, 0, 0 }, { 2, 0, 0 }, { 3, 0, 0 }, { 4, 0, 0 }, { 5, 0, 0 } };
            // Six control points at degree 3 need 6 + 3 + 1 = 10 knots; the interior knots 0.2 and
            // 0.7 split [0, 1] into three spans of different widths.
            double[] knots = { 0, 0, 0, 0, 0.2, 0.7, 1, 1, 1, 1 };

            // 5 is the distance from the first control point to the last, expected to 9 decimal
            // places.
            Assert.Equal(5, Functions.BSplineGuassLengendre(0, 1, controlPoints, knots, 3), 9);
        }

        [Fact]
        public void BulgedSegmentShorterThanTheSpacingIsStillSampled()
        {
            // A half circle of radius 0.002 is 0.0063 long, less than the spacing 0.01.
            double[,] points = Functions.GetLwPolyLine(Functions.VectorBuilder.DenseOfArray(new double[] { 0, 0 }), Functions.VectorBuilder.DenseOfArray(new double[] { 0.004, 0 }), 1, 0.01);

            // A bulge of 1 puts the centre at the chord's midpoint (0.002, 0); every row, an x and
            // a y, must lie 0.002 from it.
            for (int i = 0; i < points.GetLength(0); i++)
                Assert.Equal(0.002, Math.Sqrt(Math.Pow(points[i, 0] - 0.002, 2) + Math.Pow(points[i, 1], 2)), 9);
        }

        [Fact]
        public void ArcThroughZeroDegreesHasItsMiddleAtZero()
        {
            // Counterclockwise from 350 to 10 degrees is 20 degrees through 0; a plain average of
            // the two angles would give 180 instead.
            string path = File(Arc(0, 0, 1, 350, 10));
            Arc arc = DxfDocument.Load(path).Entities.Arcs[0];
            // The array has one slot, but the test reads three, so it relies on Get3PointsOfArc
            // replacing the array through ref.
            Vector3[] points = new Vector3[1];

            Functions.Get3PointsOfArc(arc, ref points);

            double a = 10 * Math.PI / 180;
            // Start at 350 degrees, that is -10, middle at 0 and end at 10, all on the unit
            // circle.
            Near(new Vector3(Math.Cos(a), -Math.Sin(a), 0), points[0]);
            Near(new Vector3(1, 0, 0), points[1]);
            Near(new Vector3(Math.Cos(a), Math.Sin(a), 0), points[2]);
        }
    }
}

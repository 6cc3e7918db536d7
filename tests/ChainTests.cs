/*
 * Checks how GetDxfEntities groups pieces into areas, using the Dxf helpers, which write each body
 * to a temporary file and read it with eps 0.001. Pieces far apart are expected in separate areas.
 * A gap under eps is expected to close, with both ends moved to one point. Parallel pieces are
 * expected to keep their ends unmoved, and a closed outline should come back as one closed area
 * whose pieces run end to start.
 */
using System.Linq;
using Garretor.DXFParser;
using netDxf;
using static DXFParser.Tests.Dxf;

namespace DXFParser.Tests
{
    /// <summary>How DXFWork chains the pieces whose ends meet.</summary>
    public class ChainTests
    {
        [Fact]
        public void PiecesThatTouchNothingEachMakeAnArea()
        {
            // The two lines are 5 apart, far past eps, so each is expected alone in an area of its
            // own.
            var areas = Read(Line(0, 0, 1, 0) + Line(5, 5, 6, 5));

            Assert.Equal(2, areas.Count);
            Assert.All(areas, a => Assert.Equal(DXFWork.Type.line, Assert.Single(a.Entities).type));
        }

        [Fact]
        public void GapIsClosedAtOnePoint()
        {
            // The gap is 0.0005, under eps, and the expected join is where the second line,
            // extended, crosses y = 0: its own start, not the midpoint 1.00025.
            AssertJoinedAt(new Vector3(1.0005, 0, 0), Line(0, 0, 1, 0) + Line(1.0005, 0, 1, 1));
            // Line end (2.0004,0) and arc start (2,0) are 0.0004 apart, and the join expected is
            // their midpoint, 2.0002; the skew pair below likewise expects the midpoint of (1,0,0)
            // and (1.0004,0,0.0002).
            AssertJoinedAt(new Vector3(2.0002, 0, 0), Line(0, 0, 2.0004, 0) + Arc(1, 0, 1, 0, 180));
            // Skew lines, which do not lie in one plane.
            AssertJoinedAt(new Vector3(1.0002, 0, 0.0001), Line(0, 0, 1, 0) + G(0, "LINE", 10, 1.0004, 20, 0, 30, 0.0002, 11, 1, 21, 1, 31, 1));
        }

        [Fact]
        public void ParallelLinesKeepBothPiecesAndTheirEnds()
        {
            AssertKept(Line(0, 0, 1, 0), Line(1.0005, 0.0001, 2, 0.0001));
            AssertKept(Line(0, 0, 1, 0), Line(1, 0, 2, 0));
        }

        private static void AssertKept(string first, string second)
        {
            var pieces = Assert.Single(Read(first + second)).Entities;
            // Both ends of every piece, sorted by X so that the order and direction of the pieces
            // do not matter.
            var ends = pieces.SelectMany(e => new[] { e.points[0], e.points.Last() }).OrderBy(p => p.X).ToArray();
            // Read alone, each line keeps exactly its two DXF points, so this is the list of
            // unmoved ends.
            var expected = Read(first).Concat(Read(second)).SelectMany(a => a.Entities).SelectMany(e => e.points).OrderBy(p => p.X);
            Assert.Equal(expected, ends);
        }

        private static void AssertJoinedAt(Vector3 join, string entities)
        {
            var ends = Assert.Single(Read(entities)).Entities.SelectMany(e => new[] { e.points[0], e.points.Last() });
            // Exactly two of the four ends must sit at the join; the other two must not.
            Assert.Equal(2, ends.Count(p => (p - join).Modulus() < 1e-9));
        }

        [Fact]
        public void OutlinesAreClosedAndRunOneWay()
        {
            // The third line runs from (3,0) to (0,3) and the second from (0,0) to (0,3), so one
            // piece has to be turned around to chain end to start.
            AssertClosedChain(Line(0, 0, 3, 0) + Line(0, 0, 0, 3) + Line(3, 0, 0, 3));
            // A half circle over the line, from (2,0) round to (0,0).
            AssertClosedChain(Line(0, 0, 2, 0) + Arc(1, 0, 1, 0, 180));
        }

        private static void AssertClosedChain(string entities)
        {
            var area = Assert.Single(Read(entities));
            Assert.True(area.IsClose);
            // Each piece must start within 1e-9 of the previous piece's end; the wrap from last
            // back to first is checked only through IsClose.
            for (int i = 1; i < area.Entities.Count; i++)
                Near(area.Entities[i - 1].points.Last(), area.Entities[i].points[0]);
        }
    }
}

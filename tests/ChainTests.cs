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
            var areas = Read(Line(0, 0, 1, 0) + Line(5, 5, 6, 5));

            Assert.Equal(2, areas.Count);
            Assert.All(areas, a => Assert.Equal(DXFWork.Type.line, Assert.Single(a.Entities).type));
        }

        [Fact]
        public void GapIsClosedAtOnePoint()
        {
            AssertJoinedAt(new Vector3(1.0005, 0, 0), Line(0, 0, 1, 0) + Line(1.0005, 0, 1, 1));
            AssertJoinedAt(new Vector3(2.0002, 0, 0), Line(0, 0, 2.0004, 0) + Arc(1, 0, 1, 0, 180));
        }

        private static void AssertJoinedAt(Vector3 join, string entities)
        {
            var ends = Assert.Single(Read(entities)).Entities.SelectMany(e => new[] { e.points[0], e.points.Last() });
            Assert.Equal(2, ends.Count(p => (p - join).Modulus() < 1e-9));
        }

        [Fact]
        public void OutlinesAreClosedAndRunOneWay()
        {
            AssertClosedChain(Line(0, 0, 3, 0) + Line(0, 0, 0, 3) + Line(3, 0, 0, 3));
            AssertClosedChain(Line(0, 0, 2, 0) + Arc(1, 0, 1, 0, 180));
        }

        private static void AssertClosedChain(string entities)
        {
            var area = Assert.Single(Read(entities));
            Assert.True(area.IsClose);
            for (int i = 1; i < area.Entities.Count; i++)
                Near(area.Entities[i - 1].points.Last(), area.Entities[i].points[0]);
        }
    }
}

using System.Collections;
using System.Linq;
using Xunit;

namespace FlightRouteV2.Tests
{
    /// <summary>
    /// Tests of the jobs both parts share, compiled into both test projects against each part's FlyVecFun.
    /// </summary>
    public partial class FlyVecFunTests
    {
        private static readonly FlyVecFun.SomeCalculateWay Quiet = str => { };

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).GetMag() < 1e-6, $"expected ({expected.X}, {expected.Y}, {expected.Z}), got ({actual.X}, {actual.Y}, {actual.Z})");
        }

        [Fact]
        public void ArrToVecCopiesTheVectorsInOrder()
        {
            ArrayList arr = new ArrayList { new Vector3(1, 2, 3), new Vector3(4, 5, 6) };
            Assert.Equal(new[] { new Vector3(1, 2, 3), new Vector3(4, 5, 6) }, FlyVecFun.ArrToVec(arr));
        }

        [Fact]
        public void GetPosCenterGivesCentroidOrBoxCentre()
        {
            Vector3[] pos = { new Vector3(-4, 0, 0), new Vector3(10, 2, 0), new Vector3(0, 4, 6) };
            AssertNear(new Vector3(2, 2, 2), FlyVecFun.GetPosCenter(pos));
            AssertNear(new Vector3(3, 2, 3), FlyVecFun.GetPosCenter(pos, false));
        }

        [Fact]
        public void GetVecsWithHighLengthGivesTheExtentOnEachAxis()
        {
            Vector3[] pos = { new Vector3(-4, 0, 0), new Vector3(10, 2, 0), new Vector3(0, 4, 6) };
            Assert.Equal(new double[] { 14, 4, 6 }, FlyVecFun.GetVecsWithHighLength(pos));
        }

        [Fact]
        public void ContactABOutKeepsAGroupThatNoRearrangementImproves()
        {
            // Three drones 150 apart side by side: two neighbouring pairs conflict, and every
            // rearrangement crosses their legs into more conflicts, so the nearest ends stay.
            Vector3[] row = { new Vector3(0, 0, 0), new Vector3(150, 0, 0), new Vector3(300, 0, 0) };
            Vector3[] rowEnds = row.Select(v => v + new Vector3(0, 1000, 0)).ToArray();
            Assert.Equal(rowEnds, FlyVecFun.ContactABOut(row, rowEnds, Quiet));
        }
    }
}

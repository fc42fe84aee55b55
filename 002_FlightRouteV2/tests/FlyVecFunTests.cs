/*
 * Tests the 002 FlyVecFun: the plane tolerance of IsVecsOnPlane, nearest-end matching in
 * ContactABOut, layering and its refusals in CollisionLayer, and a head-on bypass in ABypassB. The
 * class is partial and uses Quiet and AssertNear from the shared test file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace FlightRouteV2.Tests
{
    public partial class FlyVecFunTests
    {
        /// <summary>
        /// Four drones on the plane y = 1000 whose paths all cross near (600, 1000, 500).
        /// </summary>
        private static Vector3[] CrossStarts()
        {
            // A new array is returned on each call, so a test that edits one, as the off-plane
            // test does, cannot affect another. The starts sit 400 apart along z = 0 and the ends
            // lie on z = 1000.
            return new[] { new Vector3(0, 1000, 0), new Vector3(400, 1000, 0), new Vector3(800, 1000, 0), new Vector3(1200, 1000, 0) };
        }

        private static Vector3[] CrossEnds()
        {
            return new[] { new Vector3(1200, 1000, 1000), new Vector3(800, 1000, 1000), new Vector3(400, 1000, 1000), new Vector3(200, 1000, 1000) };
        }

        [Fact]
        public void IsVecsOnPlaneAllowsATenthOfAUnit()
        {
            Vector3 a = new Vector3(0, 0, 0), b = new Vector3(100, 0, 0), c = new Vector3(0, 100, 0);
            // The three points span the plane z = 0. An offset of 0.05 is inside the 0.1 tolerance
            // and 0.2 is outside it.
            Assert.True(FlyVecFun.IsVecsOnPlane(a, b, c, new Vector3(50, 50, 0.05)));
            Assert.False(FlyVecFun.IsVecsOnPlane(a, b, c, new Vector3(50, 50, 0.2)));
        }

        [Fact]
        public void ContactABOutMatchesEachStartToItsNearestEnd()
        {
            Vector3[] starts = { new Vector3(0, 0, 0), new Vector3(1000, 0, 0), new Vector3(2000, 0, 0), new Vector3(3000, 0, 0) };
            Vector3[] ends = { new Vector3(3000, 1000, 0), new Vector3(1000, 1000, 0), new Vector3(0, 1000, 0), new Vector3(2000, 1000, 0) };
            // Each start's nearest end lies directly 1000 above it, so the expected result is the
            // starts shifted by +1000 on y.
            Assert.Equal(starts.Select(v => v + new Vector3(0, 1000, 0)), FlyVecFun.ContactABOut(starts, ends, Quiet));
        }

        [Fact]
        public void CollisionLayerOffsetsCrossingDronesAlongThePlaneNormal()
        {
            Vector3[] starts = CrossStarts();
            Vector3[] ends = CrossEnds();
            List<Vector3[]> layers = FlyVecFun.CollisionLayer(starts, ends, Quiet);
            Assert.Equal(2, layers.Count);
            // Alternating +1, -1, +2 layers of 220 until a drone clears the ones before it.
            double[] offsets = { -220, 220, -440, 0 };
            for (int i = 0; i < 4; i++)
            {
                // Fresh copies supply the expected values, so they hold even if CollisionLayer
                // changes starts or ends in place. The offset is on y, the normal of the plane y =
                // 1000.
                AssertNear(CrossStarts()[i] + new Vector3(0, offsets[i], 0), layers[0][i]);
                AssertNear(CrossEnds()[i] + new Vector3(0, offsets[i], 0), layers[1][i]);
            }
        }

        [Fact]
        public void CollisionLayerRefusesOneDroneOrPointsOffThePlane()
        {
            // A single drone yields no layers.
            Assert.Empty(FlyVecFun.CollisionLayer(new[] { new Vector3(0, 0, 0) }, new[] { new Vector3(100, 0, 0) }, Quiet));
            Vector3[] ends = CrossEnds();
            // Raising y to 1500 moves this end off the plane y = 1000 that the other points share.
            ends[0] = new Vector3(1200, 1500, 1000);
            Assert.Empty(FlyVecFun.CollisionLayer(CrossStarts(), ends, Quiet));
        }

        [Fact]
        public void ABypassBMovesTheSecondOfTwoHeadOnDronesOntoARing()
        {
            // The two drones swap places along the x axis, so they meet head-on.
            Vector3[] starts = { new Vector3(0, 0, 0), new Vector3(2000, 0, 0) };
            Vector3[] ends = { new Vector3(2000, 0, 0), new Vector3(0, 0, 0) };
            List<List<Vector3>> waypoints = FlyVecFun.ABypassB(starts, ends, Quiet);
            Assert.Single(waypoints);
            // The first drone's waypoint is the midpoint of the path.
            AssertNear(new Vector3(1000, 0, 0), waypoints[0][0]);
            // The first ring point, radius 220 across the path, clears.
            AssertNear(new Vector3(1000, 220, 0), waypoints[0][1]);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace FlightRouteV2.Tests
{
    /// <summary>
    /// One class, so the tests that change FlyVecFun's static settings never run in parallel.
    /// </summary>
    public partial class FlyVecFunTests
    {
        /// <summary>
        /// ABypassB checks the legs for conflicts before it looks at the token, so with a cancelled
        /// token it returns null exactly when some pair of legs conflicts.
        /// </summary>
        private static bool HasConflict(IEnumerable<Vector3> aVecs, IEnumerable<Vector3> bVecs)
        {
            return FlyVecFun.ABypassB(aVecs.ToArray(), bVecs.ToArray(), Quiet, val => { }, new CancellationToken(true), out bool isPass) == null;
        }

        /// <summary>
        /// Four drones on the plane y = 1000 that all cross at its centre at the same moment.
        /// </summary>
        private static readonly Vector3[] CrossStarts = { new Vector3(0, 1000, 0), new Vector3(1000, 1000, 0), new Vector3(0, 1000, 1000), new Vector3(1000, 1000, 1000) };
        private static readonly Vector3[] CrossEnds = { new Vector3(1000, 1000, 1000), new Vector3(0, 1000, 1000), new Vector3(1000, 1000, 0), new Vector3(0, 1000, 0) };

        /// <summary>
        /// Six drones on the plane y = 1000 whose direct paths conflict; the first bypass attempt clears them.
        /// </summary>
        private static readonly Vector3[] SixStarts = { new Vector3(0, 1000, 0), new Vector3(600, 1000, 0), new Vector3(1200, 1000, 0), new Vector3(0, 1000, 1500), new Vector3(600, 1000, 1500), new Vector3(1200, 1000, 1500) };
        private static readonly Vector3[] SixEnds = { new Vector3(300, 1000, 1500), new Vector3(900, 1000, 1500), new Vector3(1500, 1000, 1500), new Vector3(300, 1000, 0), new Vector3(900, 1000, 0), new Vector3(1500, 1000, 300) };

        /// <summary>
        /// 3x3 landing grid on the ground, (500·column, 0, 500·row).
        /// </summary>
        private static Vector3[] Grid()
        {
            return Enumerable.Range(0, 9).Select(i => new Vector3(500 * (i % 3), 0, 500 * (i / 3))).ToArray();
        }

        [Fact]
        public void FindMaxPlaneIndicesFindsTheLargestCoplanarSet()
        {
            Vector3[] vecs = { new Vector3(50, 50, 500), new Vector3(0, 0, 0), new Vector3(100, 0, 0), new Vector3(0, 100, 0), new Vector3(100, 100, 5) };
            Assert.Equal(new List<int> { 1, 2, 3, 4 }, FlyVecFun.FindMaxPlaneIndices(vecs));
        }

        [Fact]
        public void ContactABOutMatchesNearestEndsAndKeepsDronesAlreadyThere()
        {
            Vector3[] starts = { new Vector3(0, 0, 0), new Vector3(1000, 0, 0), new Vector3(2000, 0, 0), new Vector3(3000, 0, 0) };
            Vector3[] ends = { new Vector3(3000, 800, 0), new Vector3(1000, 0, 0), new Vector3(0, 800, 0), new Vector3(2000, 800, 0) };
            Vector3[] matched = FlyVecFun.ContactABOut(starts, ends, Quiet);
            Assert.Equal(new[] { new Vector3(0, 800, 0), new Vector3(1000, 0, 0), new Vector3(2000, 800, 0), new Vector3(3000, 800, 0) }, matched);
        }

        [Fact]
        public void CollisionLayerLiftsCrossingDronesIntoConflictFreeLayers()
        {
            List<List<Vector3>> layers = FlyVecFun.CollisionLayer(CrossStarts, CrossEnds, Quiet);
            Assert.Equal(2, layers.Count);
            Assert.True(HasConflict(CrossStarts, CrossEnds));
            Assert.False(HasConflict(CrossStarts, layers[0]));
            Assert.False(HasConflict(layers[0], layers[1]));
            Assert.False(HasConflict(layers[1], CrossEnds));
            for (int i = 0; i < CrossStarts.Length; i++)
            {
                // Layers are offsets along the plane's normal only.
                Vector3 offset = layers[0][i] - CrossStarts[i];
                AssertNear(offset, layers[1][i] - CrossEnds[i]);
                Assert.Equal(0, offset.X, 6);
                Assert.Equal(0, offset.Z, 6);
            }
            Assert.Empty(FlyVecFun.CollisionLayer(CrossStarts, CrossStarts.Select(v => v + new Vector3(0, 500, 0)).ToArray(), Quiet));
        }

        [Fact]
        public void ABypassBFindsWaypointsThatClearEveryLeg()
        {
            List<int> progress = new List<int>();
            List<List<Vector3>> waypoints = FlyVecFun.ABypassB(SixStarts, SixEnds, Quiet, progress.Add, CancellationToken.None, out bool isPass);
            Assert.Single(waypoints);
            Assert.True(isPass);
            Assert.False(HasConflict(SixStarts, waypoints[0]));
            Assert.False(HasConflict(waypoints[0], SixEnds));
            Assert.Equal(new[] { 16, 33, 50, 66, 83, 100 }, progress);

            Assert.Null(FlyVecFun.ABypassB(SixStarts, SixEnds, Quiet, progress.Add, new CancellationToken(true), out isPass));
        }

        [Fact]
        public void ABypassBReportsProgressToTheEndOfEveryAttempt()
        {
            // Two drones from one start conflict whatever waypoints they take, so all three attempts run and fail.
            List<int> progress = new List<int>();
            List<List<Vector3>> waypoints = FlyVecFun.ABypassB(new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 0) }, new[] { new Vector3(1000, 0, 0), new Vector3(0, 0, 1000) }, Quiet, progress.Add, CancellationToken.None, out bool isPass);
            Assert.Empty(waypoints);
            Assert.False(isPass);
            Assert.Equal(new[] { 50, 100, 50, 100, 50, 100 }, progress);
        }

        [Fact]
        public void GetRingVecGivesTheCentreThenRingsTransferApart()
        {
            List<Vector3> ring = FlyVecFun.GetRingVec(new Vector3(0, 0, 0), new Vector3(4000, 0, 0), 0.5, 300, 4, 1500, 300);
            // Length 4000 / paunch 4 = 1000, so ceil(1000 / 300) = 4 rings: the centre, then 6, 12 and 18 points.
            Assert.Equal(37, ring.Count);
            AssertNear(new Vector3(2000, 0, 0), ring[0]);
            int[] perRing = ring.GroupBy(v => (int)Math.Round((v - ring[0]).GetMag() / 300)).OrderBy(g => g.Key).Select(g => g.Count()).ToArray();
            Assert.Equal(new[] { 1, 6, 12, 18 }, perRing);
            // The rings lie across the path, in the plane x = 2000.
            Assert.All(ring, v => Assert.Equal(2000, v.X, 6));
        }

        [Fact]
        public void GetRingVecWithLayersShiftsEachRingCentreAlongThePath()
        {
            FlyVecFun.singleCircle = false;
            try
            {
                List<Vector3> ring = FlyVecFun.GetRingVec(new Vector3(0, 0, 0), new Vector3(4000, 0, 0), 0.5, 300, 4, 1500, 300);
                Assert.Equal(4 * 37, ring.Count);
                // "retrun" alternates: 0, +1, -1, +2 steps of transfer.
                Assert.Equal(new double[] { 2000, 2300, 1700, 2600 }, new[] { ring[0].X, ring[37].X, ring[74].X, ring[111].X });
            }
            finally
            {
                FlyVecFun.singleCircle = true;
            }
        }

        [Fact]
        public void NormalPullSpreadsTheFormationRowByRowAndCentresIt()
        {
            // A zig-zag in the plane z = 500, which lies between grid rows 0 and 2.
            Vector3[] starts = Enumerable.Range(0, 9).Select(i => new Vector3(300 * i, i % 2 == 0 ? 1000 : 1300, 500)).ToArray();
            Vector3[] pulled = FlyVecFun.NormalPull(starts, Grid(), Quiet);
            for (int i = 0; i < 9; i++)
            {
                AssertNear(starts[i] + new Vector3(0, 0, 300 - 300 * (i / 3)), pulled[i]);
            }
        }

        [Fact]
        public void NormalPullSpreadsTheFormationColumnByColumnAndCentresIt()
        {
            // A zig-zag in the plane x = 500, which lies between grid columns 0 and 2.
            Vector3[] starts = Enumerable.Range(0, 9).Select(i => new Vector3(500, i % 2 == 0 ? 1000 : 1300, 300 * i)).ToArray();
            Vector3[] pulled = FlyVecFun.NormalPull(starts, Grid(), Quiet);
            for (int i = 0; i < 9; i++)
            {
                AssertNear(starts[i] + new Vector3(300 * (i % 3) - 300, 0, 0), pulled[i]);
            }
        }

        [Fact]
        public void NormalPullRefusesAnIrregularGrid()
        {
            Vector3[] starts = Enumerable.Range(0, 9).Select(i => new Vector3(300 * i, i % 2 == 0 ? 1000 : 1300, 500)).ToArray();
            Vector3[] grid = Grid();
            grid[6] = new Vector3(700, 0, 1000);
            Assert.Null(FlyVecFun.NormalPull(starts, grid, Quiet));
        }

        [Fact]
        public void ConflictNeedsCloseLinesAndCloseDronesAtOneMoment()
        {
            // Parallel legs 200 apart: 200² = 40000 is above LineDistanceSquare (32400).
            Vector3[] starts = { new Vector3(0, 0, 0), new Vector3(0, 200, 0) };
            Vector3[] ends = { new Vector3(1000, 0, 0), new Vector3(1000, 200, 0) };
            Assert.False(HasConflict(starts, ends));
            try
            {
                FlyVecFun.LineDistanceSquare = 40001;
                Assert.True(HasConflict(starts, ends));
                FlyVecFun.SpaceBetweenSquare = 39999;
                Assert.False(HasConflict(starts, ends));
            }
            finally
            {
                FlyVecFun.LineDistanceSquare = 32400;
                FlyVecFun.SpaceBetweenSquare = 62500;
            }

            // Paths that cross at different moments are no conflict; at the same moment they are.
            Assert.False(HasConflict(new[] { new Vector3(0, 0, 0), new Vector3(1000, -100, 0) }, new[] { new Vector3(2000, 0, 0), new Vector3(1000, 3900, 0) }));
            Assert.True(HasConflict(new[] { new Vector3(0, 0, 0), new Vector3(1000, -1000, 0) }, new[] { new Vector3(2000, 0, 0), new Vector3(1000, 1000, 0) }));
            // A hovering drone (a zero-length leg) on another's path at the moment it passes.
            Assert.True(HasConflict(new[] { new Vector3(500, 0, 0), new Vector3(0, 0, 0) }, new[] { new Vector3(500, 0, 0), new Vector3(1000, 0, 0) }));
        }
    }
}

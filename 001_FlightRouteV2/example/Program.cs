/*
 * Builds three nine-point formations and runs them through the FlyVecFun planners in a fixed
 * order, printing each result. ContactABOut must run first, because the end points it returns are
 * the targets that CollisionLayer and ABypassB plan against. NormalPull is then given the original
 * square and the ground grid. Console.WriteLine is passed to every planner as its message
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FlightRouteV2;

namespace Example
{
    /// <summary>
    /// Plans the transition of nine drones from a 3x3 square to a vertical line with the 001 FlyVecFun,
    /// then spreads the square for landing on a 3x3 ground grid.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Vector3[] square = new Vector3[9];
            Vector3[] line = new Vector3[9];
            Vector3[] ground = new Vector3[9];
            for (int i = 0; i < 9; i++)
            {
                // Odd indices are raised by 100, so the rows zig-zag. For example, i = 1 gives
                // (300, 1100, 0) and i = 4 gives (300, 1300, 0).
                square[i] = new Vector3(300 * (i % 3), 1000 + 300 * (i / 3) + 100 * (i % 2), 0);
                // x stays at 300 and y runs from 400 to 2800 in steps of 300, which makes a
                // vertical line in the plane z = 0.
                line[i] = new Vector3(300, 400 + 300 * i, 0);
                // The ground grid has 600 spacing on y = 0, with x and z each taking 0, 600 or
                // 1200.
                ground[i] = new Vector3(600 * (i % 3), 0, 600 * (i / 3));
            }

            Vector3[] ends = FlyVecFun.ContactABOut(square, line, Console.WriteLine);
            Print("end points", ends);

            List<List<Vector3>> layers = FlyVecFun.CollisionLayer(square, ends, Console.WriteLine);
            foreach (List<Vector3> layer in layers)
            {
                Print("layer waypoints", layer);
            }

            // The progress callback is ignored and the token never cancels.
            List<List<Vector3>> bypass = FlyVecFun.ABypassB(square, ends, Console.WriteLine, val => { }, CancellationToken.None, out bool isPass);
            Console.WriteLine("bypass passed: " + isPass);
            foreach (List<Vector3> waypoints in bypass)
            {
                Print("bypass waypoints", waypoints);
            }

            Print("spread for landing", FlyVecFun.NormalPull(square, ground, Console.WriteLine));
        }

        private static void Print(string title, IEnumerable<Vector3> vecs)
        {
            // The "0.#" format shows at most one decimal place.
            Console.WriteLine(title + ": " + string.Join(" ", vecs.Select(v => string.Format("({0:0.#}, {1:0.#}, {2:0.#})", v.X, v.Y, v.Z))));
        }
    }
}

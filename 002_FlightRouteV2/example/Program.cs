using System;
using System.Collections.Generic;
using System.Linq;
using FlightRouteV2;

namespace Example
{
    /// <summary>
    /// Plans the transition of nine drones from a 3x3 square to a vertical line with the 002 FlyVecFun.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Vector3[] square = new Vector3[9];
            Vector3[] line = new Vector3[9];
            for (int i = 0; i < 9; i++)
            {
                square[i] = new Vector3(300 * (i % 3), 1000 + 300 * (i / 3) + 100 * (i % 2), 0);
                line[i] = new Vector3(500 * i - 1700, 2600, 0);
            }

            Vector3[] ends = FlyVecFun.ContactABOut(square, line, Console.WriteLine);
            Print("end points", ends);

            foreach (List<Vector3> waypoints in FlyVecFun.ABypassB(square, ends, Console.WriteLine))
            {
                Print("bypass waypoints", waypoints);
            }

            // CollisionLayer moves the drones of both arrays in place into layers.
            foreach (Vector3[] layer in FlyVecFun.CollisionLayer(square, ends, Console.WriteLine))
            {
                Print("layer waypoints", layer);
            }
        }

        private static void Print(string title, IEnumerable<Vector3> vecs)
        {
            Console.WriteLine(title + ": " + string.Join(" ", vecs.Select(v => string.Format("({0:0.#}, {1:0.#}, {2:0.#})", v.X, v.Y, v.Z))));
        }
    }
}

/*
 * Stores a 4x3 matrix as twelve settable doubles and exposes each row as a Vector3.
 * Vector3.Multiply reads rows 0 to 3 through this indexer and returns X·row0 + Y·row1 + Z·row2 +
 * row3.
 */
using System;

namespace FlightRouteV2
{
    /// <summary>
    /// A 4x3 matrix: rows 1 to 3 hold a frame's axes and row 4 its origin.
    /// </summary>
    public class Matrix
    {
        /// <summary>
        /// All entries default to 0, so a new Matrix maps every vector to (0, 0, 0).
        /// </summary>
        public double M11 { get; set; }

        public double M12 { get; set; }

        public double M13 { get; set; }

        public double M21 { get; set; }

        public double M22 { get; set; }

        public double M23 { get; set; }

        public double M31 { get; set; }

        public double M32 { get; set; }

        public double M33 { get; set; }

        public double M41 { get; set; }

        public double M42 { get; set; }

        public double M43 { get; set; }

        /// <summary>
        /// 取第row行（从0开始）作为向量
        /// </summary>
        public Vector3 this[int row]
        {
            get
            {
                // Each read builds a new struct, so changing the returned vector leaves the matrix
                // unchanged.
                switch (row)
                {
                    case 0: return new Vector3(M11, M12, M13);
                    case 1: return new Vector3(M21, M22, M23);
                    case 2: return new Vector3(M31, M32, M33);
                    case 3: return new Vector3(M41, M42, M43);
                    // Any row outside 0 to 3 throws.
                    default: throw new ArgumentOutOfRangeException(nameof(row));
                }
            }
        }
    }
}

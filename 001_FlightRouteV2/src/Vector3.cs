using System;

namespace FlightRouteV2
{
    /// <summary>
    /// A point or direction in 3D space; a struct, so default(Vector3) is the origin.
    /// </summary>
    public struct Vector3
    {
        /// <summary>
        /// 创建向量
        /// </summary>
        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        /// <summary>
        /// Y轴单位向量 (0, 1, 0)
        /// </summary>
        public static Vector3 UnitY
        {
            get { return new Vector3(0, 1, 0); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        /// <summary>
        /// Adds the number to each component.
        /// </summary>
        public static Vector3 operator +(Vector3 a, double b)
        {
            return new Vector3(a.X + b, a.Y + b, a.Z + b);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3 operator *(Vector3 a, double b)
        {
            return new Vector3(a.X * b, a.Y * b, a.Z * b);
        }

        /// <summary>
        /// Exact comparison of the three components.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        /// <summary>
        /// 向量长度
        /// </summary>
        public double GetMag()
        {
            return Math.Sqrt(GetMagSquared());
        }

        /// <summary>
        /// 向量长度的平方
        /// </summary>
        public double GetMagSquared()
        {
            return X * X + Y * Y + Z * Z;
        }

        /// <summary>
        /// 返回同方向、长度为len的新向量；零向量得到NaN分量
        /// </summary>
        public Vector3 Normalized(double len = 1)
        {
            return this * (len / GetMag());
        }

        /// <summary>
        /// 将本向量缩放为同方向、长度为len
        /// </summary>
        public void Normalize(double len)
        {
            this = Normalized(len);
        }

        /// <summary>
        /// The vector as the row (X, Y, Z, 1) times the 4x3 matrix: X·row1 + Y·row2 + Z·row3 + row4.
        /// </summary>
        public Vector3 Multiply(Matrix m)
        {
            return m[0] * X + m[1] * Y + m[2] * Z + m[3];
        }
    }
}

// This project's stand-in for the netDxf library: the vector types that src/ calls.
using System;
using System.Globalization;

namespace netDxf
{
    /// <summary>A point or direction in space.</summary>
    public struct Vector3 : IEquatable<Vector3>
    {
        public double X;
        public double Y;
        public double Z;

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3(double[] xyz) : this(xyz[0], xyz[1], xyz[2]) { }

        /// <summary>
        /// The indexer is read-only in this stub, while netDxf's Vector3 indexer can also set a
        /// component.
        /// </summary>
        public double this[int index] => index switch
        {
            0 => X,
            1 => Y,
            2 => Z,
            _ => throw new ArgumentOutOfRangeException(nameof(index)),
        };

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator *(Vector3 a, double k) => new Vector3(a.X * k, a.Y * k, a.Z * k);
        public static Vector3 operator /(Vector3 a, double k) => new Vector3(a.X / k, a.Y / k, a.Z / k);

        public double Modulus() => Math.Sqrt(X * X + Y * Y + Z * Z);

        public double[] ToArray() => new[] { X, Y, Z };

        /// <summary>Scales this vector to length 1, in place.</summary>
        public void Normalize()
        {
            double m = Modulus();
            X /= m;
            Y /= m;
            Z /= m;
        }

        public bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Vector3 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
    }

    /// <summary>A point or direction in a plane.</summary>
    public struct Vector2
    {
        public double X;
        public double Y;

        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double this[int index]
        {
            get => index switch
            {
                0 => X,
                1 => Y,
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
            set
            {
                if (index == 0) X = value;
                else if (index == 1) Y = value;
                else throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator /(Vector2 a, double k) => new Vector2(a.X / k, a.Y / k);
        public static Vector2 operator *(double k, Vector2 a) => new Vector2(a.X * k, a.Y * k);

        public double Modulus() => Math.Sqrt(X * X + Y * Y);
    }
}

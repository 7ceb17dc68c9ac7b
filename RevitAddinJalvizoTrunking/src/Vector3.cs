using System;

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// A direction in three components, as GetRotationMatrix turns one direction onto another.
    /// Two vectors are equal when their components are.
    /// </summary>
    public struct Vector3
    {
        public double x;
        public double y;
        public double z;

        public static readonly Vector3 Zero = new Vector3(0, 0, 0);

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 CrossProduct(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public double DotProduct(Vector3 v)
        {
            return x * v.x + y * v.y + z * v.z;
        }

        /// <summary>Makes this vector unit length; a zero vector stays zero.</summary>
        public void Normalize()
        {
            double len = Math.Sqrt(x * x + y * y + z * z);
            if (len == 0) return;
            x /= len;
            y /= len;
            z /= len;
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3 && this == (Vector3)obj;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
        }
    }
}

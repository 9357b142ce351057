// Stand-in for the XNA framework's Vector2, written for this program: only the members the program calls.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero { get; } = new Vector2(0f, 0f);

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y);
        }

        /// <summary>Scales this vector to length 1. A zero vector becomes NaN, as in XNA.</summary>
        public void Normalize()
        {
            float inverse = 1f / (float)Math.Sqrt(X * X + Y * Y);
            X *= inverse;
            Y *= inverse;
        }

        public static Vector2 Normalize(Vector2 value)
        {
            value.Normalize();
            return value;
        }

        public static float Distance(Vector2 value1, Vector2 value2)
        {
            return (float)Math.Sqrt(DistanceSquared(value1, value2));
        }

        public static float DistanceSquared(Vector2 value1, Vector2 value2)
        {
            float dx = value1.X - value2.X;
            float dy = value1.Y - value2.Y;
            return dx * dx + dy * dy;
        }

        public static Vector2 Lerp(Vector2 value1, Vector2 value2, float amount)
        {
            return new Vector2(value1.X + (value2.X - value1.X) * amount, value1.Y + (value2.Y - value1.Y) * amount);
        }

        /// <summary>Catmull-Rom spline through value2 (amount 0) and value3 (amount 1).</summary>
        public static Vector2 CatmullRom(Vector2 value1, Vector2 value2, Vector2 value3, Vector2 value4, float amount)
        {
            float squared = amount * amount;
            float cubed = amount * squared;
            return new Vector2(
                CatmullRom(value1.X, value2.X, value3.X, value4.X, amount, squared, cubed),
                CatmullRom(value1.Y, value2.Y, value3.Y, value4.Y, amount, squared, cubed));
        }

        private static float CatmullRom(float v1, float v2, float v3, float v4, float amount, float squared, float cubed)
        {
            return 0.5f * (2f * v2 + (-v1 + v3) * amount + (2f * v1 - 5f * v2 + 4f * v3 - v4) * squared + (-v1 + 3f * v2 - 3f * v3 + v4) * cubed);
        }

        public static Vector2 Add(Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.X + value2.X, value1.Y + value2.Y);
        }

        public static void Multiply(ref Vector2 value1, float scaleFactor, out Vector2 result)
        {
            result = new Vector2(value1.X * scaleFactor, value1.Y * scaleFactor);
        }

        public static Vector2 operator -(Vector2 value)
        {
            return new Vector2(-value.X, -value.Y);
        }

        public static Vector2 operator +(Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.X + value2.X, value1.Y + value2.Y);
        }

        public static Vector2 operator -(Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.X - value2.X, value1.Y - value2.Y);
        }

        public static Vector2 operator *(Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.X * value2.X, value1.Y * value2.Y);
        }

        public static Vector2 operator *(Vector2 value, float scaleFactor)
        {
            return new Vector2(value.X * scaleFactor, value.Y * scaleFactor);
        }

        public static Vector2 operator *(float scaleFactor, Vector2 value)
        {
            return new Vector2(value.X * scaleFactor, value.Y * scaleFactor);
        }

        public static Vector2 operator /(Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.X / value2.X, value1.Y / value2.Y);
        }

        /// <summary>Multiplies by the reciprocal, as XNA does.</summary>
        public static Vector2 operator /(Vector2 value, float divider)
        {
            float factor = 1f / divider;
            return new Vector2(value.X * factor, value.Y * factor);
        }

        public static bool operator ==(Vector2 value1, Vector2 value2)
        {
            return value1.X == value2.X && value1.Y == value2.Y;
        }

        public static bool operator !=(Vector2 value1, Vector2 value2)
        {
            return !(value1 == value2);
        }

        public bool Equals(Vector2 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2 other && this == other;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() + Y.GetHashCode();
        }
    }
}

// Stand-in for the XNA framework's Vector4, written for this program: only the members the program calls.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Vector4 One => new Vector4(1f, 1f, 1f, 1f);

        /// <summary><see cref="One"/> under the name the program calls it by.</summary>

        public static Vector4 operator *(Vector4 value, float scaleFactor)
        {
            return new Vector4(value.X * scaleFactor, value.Y * scaleFactor, value.Z * scaleFactor, value.W * scaleFactor);
        }
    }
}

// Stand-in for the XNA framework's Color (XNA 3.x keeps it in the Graphics namespace), written for this program: only the members the program calls.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>A non-premultiplied 8-bit RGBA colour. The named colours are the standard .NET ones, fully opaque.</summary>
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public Color(byte r, byte g, byte b)
            : this(r, g, b, 255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>
        /// The channels are read-only in this stub, whereas XNA's Color lets each of R, G, B and A
        /// be set.
        /// </summary>
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public static Color TransparentBlack { get; } = new Color(0, 0, 0, 0);
        public static Color TransparentWhite { get; } = new Color(255, 255, 255, 0);
        public static Color Black { get; } = new Color(0, 0, 0);
        public static Color Blue { get; } = new Color(0, 0, 255);
        public static Color BlueViolet { get; } = new Color(138, 43, 226);
        public static Color CornflowerBlue { get; } = new Color(100, 149, 237);
        public static Color Crimson { get; } = new Color(220, 20, 60);
        public static Color Cyan { get; } = new Color(0, 255, 255);
        public static Color DarkGray { get; } = new Color(169, 169, 169);
        public static Color DarkOrchid { get; } = new Color(153, 50, 204);
        public static Color Gray { get; } = new Color(128, 128, 128);
        public static Color LightBlue { get; } = new Color(173, 216, 230);
        public static Color LightCoral { get; } = new Color(240, 128, 128);
        public static Color LightGray { get; } = new Color(211, 211, 211);
        public static Color LightPink { get; } = new Color(255, 182, 193);
        public static Color Orange { get; } = new Color(255, 165, 0);
        public static Color OrangeRed { get; } = new Color(255, 69, 0);
        public static Color Pink { get; } = new Color(255, 192, 203);
        public static Color Red { get; } = new Color(255, 0, 0);
        public static Color SkyBlue { get; } = new Color(135, 206, 235);
        public static Color Wheat { get; } = new Color(245, 222, 179);
        public static Color White { get; } = new Color(255, 255, 255);
        public static Color Yellow { get; } = new Color(255, 255, 0);
        public static Color YellowGreen { get; } = new Color(154, 205, 50);

        public static bool operator ==(Color a, Color b)
        {
            return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
        }

        public static bool operator !=(Color a, Color b)
        {
            return !(a == b);
        }

        public bool Equals(Color other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Color other && this == other;
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }
    }
}

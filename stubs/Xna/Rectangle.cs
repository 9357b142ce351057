// Stand-in for the XNA framework's Rectangle, written for this program: only the members the program calls.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int Bottom => Y + Height;

        /// <summary>The left and top edges are inside, the right and bottom edges outside.</summary>
        public bool Contains(Point value)
        {
            return X <= value.X && value.X < X + Width && Y <= value.Y && value.Y < Y + Height;
        }
    }
}

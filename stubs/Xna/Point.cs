// Stand-in for the XNA framework's Point, written for this program: only the members the program calls.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}

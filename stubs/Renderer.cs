// Stand-in for the renderer: every sprite that would be drawn is handed here and nothing is rasterised.
using System.Drawing;
using Color = Microsoft.Xna.Framework.Graphics.Color;

namespace osu.Graphics
{
    /// <summary>Counts what each frame drew.</summary>
    public static class Renderer
    {
        public static int DrawCalls;
        public static int LastFrameDrawCalls;

        public static void BeginFrame()
        {
            LastFrameDrawCalls = DrawCalls;
            DrawCalls = 0;
        }

        /// <summary>A textured quad; false when it would not show.</summary>
        public static bool Draw(RectangleF area, float alpha)
        {
            if (alpha <= 0 || area.Width <= 0 || area.Height <= 0)
                return false;
            DrawCalls++;
            return true;
        }

        /// <summary>A text run over its background and border.</summary>
        public static bool DrawText(string text, RectangleF area, Color background, Color border, float alpha)
        {
            if (alpha <= 0)
                return false;
            DrawCalls += (background.A > 0 ? 1 : 0) + (border.A > 0 ? 1 : 0) + (string.IsNullOrEmpty(text) ? 0 : 1);
            return true;
        }
    }
}

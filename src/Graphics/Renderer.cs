using System.Drawing;
using Color = Microsoft.Xna.Framework.Graphics.Color;

namespace osu.Graphics
{
    /// <summary>
    /// The renderer stand-in: every sprite that would be drawn is handed here, and nothing is rasterised. It
    /// counts what each frame drew.
    /// </summary>
    internal static class Renderer
    {
        internal static int DrawCalls;
        internal static int LastFrameDrawCalls;

        internal static void BeginFrame()
        {
            LastFrameDrawCalls = DrawCalls;
            DrawCalls = 0;
        }

        /// <summary>A textured quad; false when it would not show.</summary>
        internal static bool Draw(Drawable2 drawable, RectangleF area, float alpha)
        {
            if (drawable.Alpha * alpha <= 0 || area.Width <= 0 || area.Height <= 0)
                return false;
            DrawCalls++;
            return true;
        }

        /// <summary>A text run over its background and border.</summary>
        internal static bool DrawText(Drawable2 drawable, string text, RectangleF area, Color background, Color border, float alpha)
        {
            if (drawable.Alpha * alpha <= 0)
                return false;
            DrawCalls += (background.A > 0 ? 1 : 0) + (border.A > 0 ? 1 : 0) + (string.IsNullOrEmpty(text) ? 0 : 1);
            return true;
        }
    }
}

// Stand-in for the renderer's GL window: a plain WinForms form. No GL context is made and nothing is
// rasterised; the flags are only kept.
using System.Windows.Forms;
using OpenTK.Graphics;

public class GameWindowBase : Form
{
    protected readonly GraphicsContextFlags ContextFlags;

    public GameWindowBase(GraphicsContextFlags flags)
    {
        ContextFlags = flags;
    }
}

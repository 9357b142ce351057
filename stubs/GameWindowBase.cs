// Stand-in for the renderer's GL window: a plain WinForms form. No GL context is made, so the flags have no
// effect.
using System.Windows.Forms;
using OpenTK.Graphics;

public class GameWindowBase : Form
{
    public GameWindowBase(GraphicsContextFlags flags)
    {
    }
}

// Stand-in for the XNA framework's input enums (Keys, ButtonState), written for this program: only the members the program calls.
namespace Microsoft.Xna.Framework.Input
{
    /// <summary>Values are the Windows virtual-key codes, so a System.Windows.Forms.Keys key code casts straight across.</summary>
    public enum Keys
    {
        None = 0,
        Tab = 9,
        Enter = 13,
        Escape = 27,
        Space = 32,
        PageUp = 33,
        PageDown = 34,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        // D0 to D9 are all listed: the program tests the range D0..D9 and subtracts D1.
        D0 = 48,
        D1 = 49,
        D2 = 50,
        D3 = 51,
        D4 = 52,
        D5 = 53,
        D6 = 54,
        D7 = 55,
        D8 = 56,
        D9 = 57,
        A = 65,
        C = 67,
        D = 68,
        E = 69,
        F = 70,
        G = 71,
        J = 74,
        K = 75,
        L = 76,
        N = 78,
        P = 80,
        R = 82,
        S = 83,
        W = 87,
        X = 88,
        Y = 89,
        Z = 90,
        F3 = 114,
        F4 = 115,
        F5 = 116,
        F8 = 119,
        F9 = 120,
        F11 = 122,
        F12 = 123,
        LeftShift = 160,
        OemSemicolon = 186,
        OemPlus = 187,
        OemMinus = 189,
    }

    public enum ButtonState
    {
        Released = 0,
        Pressed = 1,
    }
}

// Stand-in for the XNA framework's MathHelper, written for this program: only the members the program calls.
namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        // The same float literals as XNA, which differ in the last bit from (float)(2 * Math.PI) etc.
        public const float TwoPi = 6.283185f;
        public const float PiOver2 = 1.570796f;
    }
}

/*
 * A four-byte ARGB colour whose channels can only be set through FromArgb, which takes alpha
 * first. White and Black are opaque presets, and SizeInBytes counts the four channel bytes.
 */
namespace CompanionApp
{
    /// <summary>
    /// Simple ARGB color value.
    /// </summary>
    public struct ColorVal
    {
        public const int SizeInBytes = 4;

        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }
        public byte A { get; private set; }

        public static ColorVal FromArgb(byte a, byte r, byte g, byte b)
        {
            return new ColorVal { R = r, G = g, B = b, A = a };
        }

        public static ColorVal White = FromArgb(255, 255, 255, 255);
        public static ColorVal Black = FromArgb(255, 0, 0, 0);
    }
}

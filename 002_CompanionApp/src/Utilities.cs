/*
 * Small helpers: string truncation, generic clamping, packing ColorVal to and from a 32-bit ARGB
 * int, a repeating timer factory and one shared TextParser.
 */
using System;
using System.Timers;

namespace CompanionApp
{
    /// <summary>
    /// Miscellaneous helper functions.
    /// </summary>
    public static class Utilities
    {
        public static string StringTruncate(this string str, int maxLength)
        {
            // Shorter strings are returned as is; otherwise the first maxLength characters, e.g.
            // abcdef with 4 gives abcd.
            if (str.Length < maxLength)
                return str;
            return str.Substring(0, maxLength);
        }

        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            // min is tested first, e.g. 5.Clamp(0, 3) gives 3.
            if (val.CompareTo(min) < 0)
                return min;
            if (val.CompareTo(max) > 0)
                return max;
            return val;
        }

        public static int GetIntForColor(ColorVal c)
        {
            // Alpha sits in the top byte, so opaque colours give negative ints, e.g. White gives
            // -1; getPixelColorFor reverses this.
            return c.B + (c.G << 8) + (c.R << 16) + (c.A << 24);
        }

        public static ColorVal getPixelColorFor(int colorVal)
        {
            return ColorVal.FromArgb((byte)(colorVal >> 24), (byte)(colorVal >> 16), (byte)(colorVal >> 8), (byte)colorVal);
        }

        /// <summary>
        /// Creates and starts a repeating timer that calls the callback every timeSpan milliseconds.
        /// </summary>
        public static Timer ConstructTimer(ElapsedEventHandler callback, int timeSpan)
        {
            // Elapsed fires on a thread-pool thread and repeats until the caller stops or disposes
            // the returned timer.
            var timer = new Timer();
            timer.Elapsed += callback;
            timer.Interval = timeSpan;
            timer.AutoReset = true;
            timer.Start();
            return timer;
        }

        public static TextParser TextParser { get; private set; } = new TextParser();
    }
}

/*
 * Static helpers for the platform layer: the main window, colour conversion from core values,
 * image tinting, stripping of formatting codes, and window actions that go through NSApplication.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace OSX
{
    public class PlatformUtil
    {
        /// <summary>
        /// The first window in the application's window list; it throws if there is none.
        /// </summary>
        public static NSWindow MainWindow { get { return NSApplication.SharedApplication.Windows[0]; } }

        public static NSColor GetMojanglesColor()
        {
            return NSColor.FromRgb(65, 62, 62);
        }        

        public static NSColor NSColorFromInt(int intColor)
        {
            byte[] colorBytes = BitConverter.GetBytes(intColor);
            // Reads the int as ARGB on a little-endian machine: byte 2 is red, byte 1 green, byte
            // 0 blue and byte 3 alpha. For example, 0xFFFF0000 gives bytes 00 00 FF FF, which is
            // opaque red.
            return NSColor.FromRgba(colorBytes[2]/255f, colorBytes[1]/255f, colorBytes[0]/255f, colorBytes[3]/255f);
        }

        /// <summary>
        /// The core keeps player colours as the decimal text of that int. A player with no
        /// colour, such as a chat sender, shows in white, the chat's default colour.
        /// </summary>
        public static NSColor NSColorFromInt(string intColor)
        {
            // int.Parse throws FormatException on text that is not a whole number.
            return intColor == null ? NSColor.White : NSColorFromInt(int.Parse(intColor));
        }

        public static NSColor NSColorFromColorVal(CompanionApp.ColorVal colorVal)
        {
            return NSColor.FromRgb(colorVal.R, colorVal.G, colorVal.B);
        }

        public static NSImage ImageTintedWithColor(NSImage image, NSColor tint)
        {
            // Works on a copy, so the source image is left unchanged.
            NSImage tintedImage = (NSImage)image.Copy();
            CGRect imageBounds = new CGRect(0, 0, image.Size.Width, image.Size.Height);

            tintedImage.LockFocus();
            tint.Set();
            // SourceAtop paints only where the image already has pixels, keeping its transparent
            // areas and its shape.
            NSGraphics.RectFill(imageBounds,NSCompositingOperation.SourceAtop);
            tintedImage.UnlockFocus();
            // Marks the result as not a template so it is drawn in its own colours.
            tintedImage.Template = false;

            return tintedImage;
        }

        public static string RemoveFormattingCodes(string s)
        {
            // Removes each § together with the one character after it, so "§cHi" becomes "Hi".
            return System.Text.RegularExpressions.Regex.Replace(s, "§.", "");
        }

        public static void ResizeWindow(NSWindow window, CGSize size)
        {
            // A null window is ignored.
            if (window != null)
            {
                window.SetContentSize(size);
            }
        }

        #region NSWindow Methods
        public static bool IsFullscreen()
        {
            // Mask test that is true only when the full-screen style bit is set.
            return (MainWindow.StyleMask & NSWindowStyle.FullScreenWindow) == NSWindowStyle.FullScreenWindow;
        }

        public static void ExitWindow()
        {
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
        }

        public static void MinimizeWindow()
        {
            // Minimizes all of the application's windows, not just the main one.
            NSApplication.SharedApplication.MiniaturizeAll(NSApplication.SharedApplication);
        }

        public static void ToggleFullScreen()
        {
            MainWindow.ToggleFullScreen(NSApplication.SharedApplication);
        }
        #endregion
    }
}

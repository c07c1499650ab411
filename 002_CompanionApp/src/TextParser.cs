using System;
using System.Collections.Generic;
using System.Linq;

namespace CompanionApp
{
    /// <summary>
    /// Splits game text on the section sign plus a code character into runs, each with one colour
    /// and format.
    /// </summary>
    public class TextParser
    {
	    /// <summary>
	    /// Codes are the character with this value followed by one key from the tables below.
	    /// </summary>
	    const int EDIT_TEXT_ATTRIBUTE_TAG = 167;

        public enum FontFormat
        {
            Bold,
            StrikeThrough,
            Underline,
            Italic,
            Normal,
            Reset
        }

        private Dictionary<char, FontFormat> mFormats;
        private Dictionary<char, ColorVal> mColors;

        public TextParser()
        {
            mColors = new Dictionary<char, ColorVal>();
            mColors['0'] = ColorVal.FromArgb(0xff,  0, 0, 0);
            mColors['1'] = ColorVal.FromArgb(0xff, 0, 0, 170);
            mColors['2'] = ColorVal.FromArgb(0xff, 0, 170, 0);
            mColors['3'] = ColorVal.FromArgb(0xff, 0, 170, 170);
            mColors['4'] = ColorVal.FromArgb(0xff, 170, 0, 0);
            mColors['5'] = ColorVal.FromArgb(0xff, 170, 0, 170);
            mColors['6'] = ColorVal.FromArgb(0xff, 0xff, 170, 0);
            mColors['7'] = ColorVal.FromArgb(0xff, 170, 170, 170);
            mColors['8'] = ColorVal.FromArgb(0xff, 85, 85, 85);
            mColors['9'] = ColorVal.FromArgb(0xff, 85, 85, 255);
            mColors['a'] = ColorVal.FromArgb(0xff, 85, 255, 85);
            mColors['b'] = ColorVal.FromArgb(0xff, 85, 255, 255);
            mColors['c'] = ColorVal.FromArgb(0xff, 255, 85, 85);
            mColors['d'] = ColorVal.FromArgb(0xff, 255, 85, 255);
            mColors['e'] = ColorVal.FromArgb(0xff, 255, 255, 85);
            mColors['f'] = ColorVal.FromArgb(0xff, 255, 255, 255);

            //Missing: obfuscated
            mFormats = new Dictionary<char, FontFormat>();
            mFormats['l'] = FontFormat.Bold;
            mFormats['m'] = FontFormat.StrikeThrough;
            mFormats['n'] = FontFormat.Underline;
            mFormats['o'] = FontFormat.Italic;
            mFormats['r'] = FontFormat.Reset;
        }

        //If a range of color/formatting is called out in a middle of the string, that's not handled well
        public struct TextRange
        {
            public string Text { get; set; }
            public int RangeStart { get; set; }
            public int RangeEnd { get; set; }
            public FontFormat Format { get; set; }
            public ColorVal Color { get; set; }
        }
        public List<TextRange> ParseText(string text, FontFormat defaultFormat, ColorVal defaultColor)
        {
            //Need to track current color and current font
            //When we run into that character, build a new range from the previous and then make new current attribute characters
            List<TextRange> ret = new List<TextRange>();

            FontFormat currentFormat = defaultFormat;
            FontFormat previousFormat = defaultFormat;

            ColorVal currentColor = defaultColor;
            ColorVal previousColor = defaultColor;

            //We don't copy the whole string, we just track the indeces and then go back and copy the strings ourselves
            int rangeStart = 0;
            // Stops one short of the end so text[i + 1] exists; a tag as the last character is
            // kept as plain text.
            for(int i = 0; i < text.Count() - 1; ++i)
            {
                char c = text[i];
                char n = text[i + 1];
                bool formatChanged = false;
                if(c == EDIT_TEXT_ATTRIBUTE_TAG)
                {
                    if(mColors.ContainsKey(n))
                    {
                        //New color
                        currentColor = mColors[n];
                        formatChanged = true;
                    }
                    else if(mFormats.ContainsKey(n))
                    {
                        if (mFormats[n] == FontFormat.Reset)
                        {
                            // Reset restores the caller's defaults, the same the first run starts
                            // with.
                            currentFormat = defaultFormat;
                            currentColor = defaultColor;
                        }
                        else
                        {
                            currentFormat = mFormats[n];
                        }
                        formatChanged = true;
                    }

                    if(formatChanged)
                    {
                        //Check if we should make a new range before changing the color
                        SliceNewParsedTextRange(ret, text, previousColor, previousFormat, ref rangeStart, i);
                        // Skips the tag and its code, so "§cHi" gives an empty run then "Hi"
                        // starting at 2.
                        rangeStart += 2;//Go past this character so we dont' get a weird direct prepend

                        previousColor = currentColor;
                        previousFormat = currentFormat;
                    }
                }
            }
            // The last run covers from after the final tag to the end, and is empty if the text
            // ends with a tag.
            SliceNewParsedTextRange(ret, text, currentColor, currentFormat, ref rangeStart, text.Count());
            return ret;
        }

        private void SliceNewParsedTextRange(List<TextRange> ret, string text, ColorVal color, FontFormat format, ref int startRange, int endRange)
        {
            TextRange r = new TextRange();
            r.Color = color;
            r.Format = format;
            r.RangeStart = startRange;
            r.RangeEnd = endRange;
            r.Text = text.Substring(startRange, endRange - startRange);
            ret.Add(r);
            startRange = endRange;
        }
    }
}

/*
 * Renders chat into a text view with formatting. OnPlayerMessage appends a coloured prefix, then
 * each parsed text range of the message with its own colour and style, then a newline, and then
 * scrolls to the end. OnCommandMessage appends a whole white line. Every append goes to the end of
 * chatLog's text storage, so the log reads in arrival order, and each piece carries mChatFont
 * unless a bold range swaps it.
 */
using System;
using AppKit;
using Foundation;
using CompanionApp;
using static CompanionApp.TextParser;

namespace OSX
{
    [Register("ChatBoxView")]
    public class ChatBoxView : NSViewController, CompanionApp.IChatBoxView
    {
        /// <summary>
        /// Font applied to every appended piece; it is created once, in the constructor.
        /// </summary>
        NSFont mChatFont;

        public ChatBoxView(IntPtr handle) : base(handle)
        {
            mChatFont = NSFont.FromFontName("Mojangles", 16);
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }

        #region IChatBoxView
        /// <summary>
        /// The order matters: prefix, then body, then scroll, so the range (Length, 0) is the true
        /// end after both appends and the newest line comes into view.
        /// </summary>
        void IChatBoxView.OnPlayerMessage(PlayerMessage message)
        {
            this.AddPrefixToLog(message.Prefix, message);
            this.AddMessageToLog(message);
            chatLog.ScrollRangeToVisible(new NSRange(chatLog.TextStorage.Length, 0));
        }

        private void AddPrefixToLog(string prefix, PlayerMessage message)
        {
            NSMutableAttributedString nsPrefix = new NSMutableAttributedString(prefix);
            NSColor nsColor = PlatformUtil.NSColorFromInt(message.From.Color);
            // Private tells show their prefix in white instead of the sender's colour.
            if(message.Type == PlayerMessage.MessageType.Tell)
                nsColor = NSColor.White;

            // Both attributes cover the whole prefix, from 0 to its length.
            nsPrefix.AddAttribute(NSStringAttributeKey.ForegroundColor, nsColor, new NSRange(0, prefix.Length));
            nsPrefix.AddAttribute(NSStringAttributeKey.Font, mChatFont, new NSRange(0, prefix.Length));
            chatLog.TextStorage.Append(nsPrefix);
        }

        private void AddMessageToLog(PlayerMessage message)
        {
            // Each range becomes its own attributed string, so colour and format change only at
            // range boundaries; a message with no ranges still gets the trailing newline.
            foreach(CompanionApp.TextParser.TextRange range in message.ParsedTextList)
            {
                NSRange nsRange = new NSRange(0, range.Text.Length);
                NSMutableAttributedString nsMessage = new NSMutableAttributedString(range.Text);
                NSColor nsColor = PlatformUtil.NSColorFromColorVal(range.Color);
                nsMessage.AddAttribute(NSStringAttributeKey.ForegroundColor, nsColor, nsRange);
                nsMessage.AddAttribute(NSStringAttributeKey.Font, mChatFont, nsRange);

                // A range takes at most one format; any value outside these four cases keeps only
                // its colour and the chat font.
                switch(range.Format)
                {
                    case FontFormat.Bold:
                        // Adding a Font attribute over the same range replaces mChatFont, so bold
                        // text is drawn in the 12-point bold system font rather than the chat
                        // font.
                        nsMessage.AddAttribute(NSStringAttributeKey.Font, NSFont.BoldSystemFontOfSize(12), nsRange);
                        break;
                    case FontFormat.StrikeThrough:
                        // The value 1 turns on a single-line strikethrough; underline below uses
                        // the same value.
                        nsMessage.AddAttribute(NSStringAttributeKey.StrikethroughStyle, NSNumber.FromInt32(1), nsRange);
                        break;
                    case FontFormat.Underline:
                        nsMessage.AddAttribute(NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt32(1), nsRange);
                        break;
                    case FontFormat.Italic:
                        // Italic is simulated by skewing the glyphs with an obliqueness of 0.2.
                        nsMessage.AddAttribute(NSStringAttributeKey.Obliqueness, NSNumber.FromFloat(0.2f), nsRange);
                        break;
                }

                chatLog.TextStorage.Append(nsMessage);
            }

            // Ends the message line; the newline carries no attributes of its own.
            NSMutableAttributedString newline = new NSMutableAttributedString("\n");
            chatLog.TextStorage.Append(newline);
        }

        private void AppendFormattedString(string newString, NSColor color)
        {
            NSMutableAttributedString nsPrefix = new NSMutableAttributedString(newString);
            NSRange nsRange = new NSRange(0, newString.Length);

            nsPrefix.AddAttribute(NSStringAttributeKey.ForegroundColor, color, nsRange);
            nsPrefix.AddAttribute(NSStringAttributeKey.Font, mChatFont, nsRange);
            chatLog.TextStorage.Append(nsPrefix);
        }

        void IChatBoxView.OnCommandMessage(string message)
        {
            // Command output gets its own line; unlike player messages, this does not scroll the
            // log.
            AppendFormattedString(message + "\n", NSColor.White);
        }
        #endregion

        [Outlet]
        NSTextView chatLog { get; set; }

        void ReleaseDesignerOutlets()
        {
            // Disposes the outlet and clears the reference so the disposed view is not reached
            // again.
            if (chatLog != null)
            {
                chatLog.Dispose();
                chatLog = null;
            }
        }
    }
}

/*
 * Text entry for chat with a command history. Pressing enter in editBox runs commandEntered, which
 * passes the trimmed text to every registered callback and pushes it onto pastCommands, newest
 * first. SlashCommandEditorDelegate caps the field at 255 characters and turns the up and down
 * arrow keys into StepPastCommand calls. Those calls walk pastCommandIndex through the list and
 * put the caret at the end of the recalled text.
 */
using AppKit;
using CompanionApp;
using CompanionApp.Properties;
using Foundation;
using ObjCRuntime;
using System;
using System.Collections.Generic;

namespace OSX
{
	[Register("ChatMessageSenderView")]
	public class ChatMessageSenderView : NSViewController, CompanionApp.IChatMessageSenderView
	{
	    /// <summary>
	    /// Starts as an empty delegate, so sending works before any callback is registered; each
	    /// registration adds to it.
	    /// </summary>
	    Action<string> mOnSendMessage = delegate { };
        /// <summary>
        /// Index 0 is the most recent command; the list holds at most maxCommandHistoryCount
        /// entries.
        /// </summary>
        List<string> pastCommands = new List<string>();
        NSTextView textEditor;
	    /// <summary>
	    /// A value of -1 means no history entry is shown and the box has been cleared.
	    /// </summary>
	    int pastCommandIndex;
	    const int maxCommandHistoryCount = 30;

        public ChatMessageSenderView(IntPtr handle) : base(handle) {}

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            editBox.Font = NSFont.FromFontName("Mojangles", 18);
            editBox.Delegate = null;
            // Installs the delegate that limits length and intercepts the arrow keys.
            editBox.Delegate = new SlashCommandEditorDelegate(this);
            editBox.PlaceholderString = Loc.chat_typehere;
        }

        /// <summary>
        /// Up (true) moves toward older commands, down toward newer ones. With pastCommands ["b",
        /// "a"] and index -1: up shows "b" (0), up shows "a" (1), and a further up computes 2,
        /// which is not below Count, so nothing changes. Down from 0 computes -1 and clears the
        /// box.
        /// </summary>
        public void StepPastCommand(bool isBackInTime)
	    {
	        int newIndex = pastCommandIndex + (isBackInTime ? 1 : -1);
	        if (newIndex < pastCommands.Count)
	        {
	            if (newIndex >= 0)
	            {
	                pastCommandIndex = newIndex;
	                editBox.StringValue = pastCommands[pastCommandIndex];
	            }
	            else
	            {
	                pastCommandIndex = -1;
	                editBox.StringValue = "";
	            }
	            if (textEditor == null)
	            {
	                // The field editor is the text view that edits the field while it has focus;
	                // it is fetched once and reused.
	                textEditor = PlatformUtil.MainWindow.FieldEditor(true, editBox) as NSTextView;
	            }
	            // A zero-length selection at the end of the text places the caret after the
	            // recalled command.
	            textEditor.SetSelectedRange(new NSRange(editBox.StringValue.Length, 0));
	        }
	    }

        #region IChatMessageSenderView
        void IChatMessageSenderView.Clear()
		{
			editBox.StringValue = "";
		}

		void IChatMessageSenderView.RegisterOnSendMessage(Action<string> callback)
		{
			mOnSendMessage += callback;
	    }

	    void IChatMessageSenderView.StartTell(string playerName)
        {}

		[Action("commandEntered:")]
		void commandEntered(NSTextField sender)
		{
		    string inputString = editBox.StringValue.Trim();
            // Blank or whitespace-only input sends nothing and leaves the box as it is.
            if (inputString != "")
            {
                mOnSendMessage(inputString);
                // Only a repeat of the newest entry is skipped, so "a", "b", "a" stores all three.
                if (pastCommands.Count == 0 || pastCommands[0] != inputString)
                {
                    pastCommands.Insert(0, inputString);
                    // Keeps the list at 30 by dropping the oldest entry when the 31st is added.
                    if (pastCommands.Count > maxCommandHistoryCount)
                    {
                        pastCommands.RemoveAt(pastCommands.Count-1);
                    }
                }
                // Resets history browsing so the next up press starts from the newest command.
                pastCommandIndex = -1;
                editBox.StringValue = string.Empty;
            }
        }
        #endregion

        [Outlet]
        NSTextField editBox { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (editBox != null)
            {
                editBox.Dispose();
                editBox = null;
            }
        }
    }

    internal class SlashCommandEditorDelegate : NSTextFieldDelegate
    {
        ChatMessageSenderView owner;

        public SlashCommandEditorDelegate(ChatMessageSenderView owner)
        {
            this.owner = owner;
        }

        public override void Changed(NSNotification notification)
        {
            var textfield = notification.Object as NSTextField;
            const int charLimit = 255;

            // Truncation keeps the first 255 characters; the null check skips notifications whose
            // object is not a text field.
            if (textfield != null && textfield.StringValue.Length > charLimit)
            {
                textfield.StringValue = textfield.StringValue.Remove(charLimit);
            }
        }

        public override bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector)
        {
            // Arrow keys arrive as these selector names. Returning true marks them handled so the
            // text view does not also move the caret; every other command returns false to get
            // default handling.
            switch (commandSelector.Name)
            {
                case "moveUp:":
                    owner.StepPastCommand(true);
                    return true;
                case "moveDown:":
                    owner.StepPastCommand(false);
                    return true;
            }
            return false;
        }
    }
}

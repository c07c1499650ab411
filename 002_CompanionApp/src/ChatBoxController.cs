/*
 * Connects the chat box view to the game: incoming player messages and command results are shown
 * in the view and added to a UTF-8 text log, and typed text is sent as either a chat line or a
 * command. The log path is set once the active players are initialized. The file is opened lazily
 * on the first write. UnInit waits for the latest pending write and then disposes the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static CompanionApp.TextParser;

namespace CompanionApp
{
    public class ChatBoxController : ViewController
    {
        /// <summary>
        /// Handlers are added to the root's subscriber with +=, so they sit beside other listeners
        /// rather than replacing them. The log path is computed only when the active players are
        /// initialized, because the file name comes from the host player; until then every write is
        /// dropped.
        /// </summary>
        public void Init(IChatBoxView view, IChatMessageSenderView messageView, DashboardRootController root)
        {
            base.Init(view, root);

            root.ActivePlayers.OnPlayersInitialized += () =>
            {
                mChatLogFilepath = GenerateChatLogFilename(root);
            };

            root.Subscriber.OnPlayerMessage += OnPlayerMessage;
            messageView.RegisterOnSendMessage(OnSendChatMessage);
            root.Subscriber.OnExecuteResponse += OnExecuteResponse;
            root.Subscriber.OnMessageError += OnError;
        }

        /// <summary>
        /// The log is closed before the base teardown so the latest pending write finishes and the
        /// file stream is released.
        /// </summary>
        public override void UnInit()
        {
            CloseChatLog();
            base.UnInit();
        }

        private IChatBoxView GetView()
        {
            return mView as IChatBoxView;
        }

        private ChatBoxModel GetModel()
        {
            return mModel as ChatBoxModel;
        }

        private void OnPlayerMessage(PlayerMessage message)
        {
            // Format codes are parsed with normal font and white as the defaults before the view
            // sees the message. The log gets the prefix and the message text joined with no
            // separator.
            message.ParseMessageFormatCodes(FontFormat.Normal, ColorVal.White);
            GetView().OnPlayerMessage(message);
            WriteToChatLog(string.Format("{0}{1}", message.Prefix, message.Message));
        }

        private void OnError(MCMessage req, MCAPI.MessageError error)
        {
            // Only errors for requests whose exact runtime type is ExecuteRequest reach the chat
            // box; errors for any other request are ignored here.
            if (req.GetType() == typeof(ExecuteRequest))
            {
                GetView().OnCommandMessage(error.ErrorMessage);
                WriteToChatLog(error.ErrorMessage);
            }
        }

        private void OnExecuteResponse(ExecuteResponse res, ExecuteRequest req)
        {
            // The private-message commands tell, w and msg show and log no status line.
            switch (req.Command)
            {
                case "tell":
                case "w":
                case "msg":
                    return;
            }

            if (res.StatusMessage != null)
            {
                GetView().OnCommandMessage(res.StatusMessage);
                WriteToChatLog(res.StatusMessage);
            }
        }

        private void OnSendChatMessage(string msg)
        {
            string trimmed = msg;
            trimmed = trimmed.Trim();
            MCMessage mcMessage;

            // Text counts as a command only when, after trimming, it starts with a slash and is
            // longer than one character. For example, " /time " is sent as ExecuteRequest("time"),
            // while a lone "/" or plain text goes out as a SayRequest of the untrimmed input.
            if (trimmed.Count() > 1 && trimmed[0] == '/')
            {
                trimmed = trimmed.Remove(0,1);
                mcMessage = new ExecuteRequest(trimmed);
            }
            else
            {
                mcMessage = new SayRequest(msg);
            }

            MCMessage.Send(mcMessage, MCRequestPriority.High);
        }

        private void OpenChatLogFile()
        {
            if (mChatLogFilepath == null)
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(mChatDir);
                // CreateNew throws if the file already exists. The error is logged, mChatLog stays
                // null, and the next write tries to open the file again.
                mChatLog = new FileStream(mChatLogFilepath, FileMode.CreateNew);
            }
            catch (Exception e)
            {
                CompanionApp.Get().Platform.DebugLog(string.Format("Failed to open chat log file with error: {0}", e.Message));
            }
        }

        private string GenerateChatLogFilename(DashboardRootController root)
        {
            string levelName = root.ActivePlayers.HostPlayer != null ? root.ActivePlayers.HostPlayer.Name : "";
            // Characters a file name can't hold, such as path separators, become underscores so
            // the log stays in the chat folder.
            levelName = string.Join("_", levelName.Split(Path.GetInvalidFileNameChars()));
            string dateVal = DateTime.UtcNow.ToString("MM_dd_yyyy");

            // Example: a host named "a/b" becomes "a_b", giving ChatLogs/a_b_MM_dd_yyyy.txt under
            // the documents folder. If that name is taken, the suffixes _1, _2 and so on are tried
            // until a free name is found.
            string fileName = string.Format("{0}/{1}_{2}", mChatDir, levelName, dateVal);
            string filePath = string.Format("{0}.txt", fileName);
            if (File.Exists(filePath))
            {
                int incrementVal = 1;
                string newName;
                do
                {
                    newName = string.Format("{0}_{1}.txt", fileName, incrementVal++);
                } while (File.Exists(newName));

                filePath = newName;
            }

            return filePath;
        }

        private void WriteToChatLog(string data)
        {
            if (mChatLog == null)
            {
                OpenChatLogFile();
                if (mChatLog == null)
                {
                    return;
                }
            }

            Byte[] dataBytes = Encoding.UTF8.GetBytes(data + "\r\n");
            // A write starts without waiting for the one before it. Only the latest task is kept,
            // and that is the task CloseChatLog waits on.
            mLastLogTask = mChatLog.WriteAsync(dataBytes, 0, dataBytes.Count());
        }

        private void CloseChatLog()
        {
            if (mLastLogTask != null && !mLastLogTask.IsCompleted)
            {
                mLastLogTask.Wait();
            }

            if (mChatLog != null)
            {
                mChatLog.Dispose();
                mChatLog = null;
            }
        }

        private readonly string mChatDir = string.Format("{0}/{1}", CompanionApp.DocumentsDir, "ChatLogs");
        private FileStream mChatLog;
        private string mChatLogFilepath;
        private Task mLastLogTask;
    }
}

/*
 * Wraps a SocketServer websocket that sends requests and telemetry subscriptions and turns replies
 * into main-thread callbacks. Each outgoing request is serialized, encrypted once encryption is
 * on, and broadcast, and its request id is recorded with an Interpreter that holds the original
 * message and an optional response parser. Incoming frames reach PayloadReceived either straight
 * from the server or from mMessages, which a background update drains. There they are decoded,
 * parsed, matched to a pending request and turned into actions on mMessageCallbacks. A second
 * background update runs those actions on the main thread, and that is where OnMessage and
 * OnMessageError fire. Closing the socket drops all pending requests and turns encryption off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using System.Collections;
using vtortola.WebSockets;
using System.Diagnostics.Contracts;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;

using PurposeType = System.String;


namespace CompanionApp
{
    public class MCAPI
    {
        /// <summary>
        /// Response comes first and the originating request second; telemetry events pass null for
        /// the request because no request produced them.
        /// </summary>
        public delegate void MCMessageCallback( MCMessage response, MCMessage request );
        public delegate void MCMessageErrorCallback( MCMessage request, MessageError error );

        /// <summary>
        /// All three callbacks default to empty delegates, so raising them with no handler attached
        /// does nothing and needs no null check.
        /// </summary>
        public MCMessageCallback OnMessage { get; set; } = delegate { };

        public MCMessageErrorCallback OnMessageError { get; set; } = delegate { };

        /// <summary>
        /// Receives the address string the server reports for the connection that closed.
        /// </summary>
        public Action<string> OnWebSocketClose { get; set; } = delegate { };

        public int WebSocketPort { get { return mServer.BoundPort; } }

        public bool EncryptionEnabled { get { return mEncryption.Enabled; } }

        /// <summary>
        /// Counts requests that were sent and not yet answered. An entry leaves on a matched
        /// response, on a failed send, or when the socket closes.
        /// </summary>
        public int PendingRequests { get { return mReqIDToInterpreter.Count; } }

        /// <summary>
        /// Invalid has no wire-name mapping and stands for any event name that is not recognised.
        /// </summary>
        public enum TelemetryType
        {
            PlayerTravelled,
            ChunkLoad,
            ChunkUnLoad,
            ChunkChange,
            PlayerJoin,
            PlayerLeave,
            PlayerMessage,
            GameSessionComplete,
            Invalid
        }

        public class MessageError
        {
            public const int CheatsDisabled = -2147483641;
            /// <summary>
            /// ExecutionFail is the code reported when completing the key exchange throws.
            /// </summary>
            public const int ExecutionFail = -2147352576;
            /// <summary>
            /// Builds a new instance with code 0 on every access. It is reported when a broadcast
            /// fails.
            /// </summary>
            public static MessageError NotConnected { get { return new MessageError(0, "Not Connected"); } }
            public string ErrorMessage { get; set; } = "";

            public MessageError(int errorCode, string errorMsg) { ErrorCode = errorCode;  ErrorMessage = errorMsg; }

            public int ErrorCode { get; set; }
        }

        public event EventHandler<ClientConnectedEventArgs> ClientConnected;

        /// <summary>
        /// OnReceive is attached before Init, and mMessages is handed to the server. UpdateMessages
        /// later drains that queue as SocketMessage items into the same PayloadReceived handler.
        /// </summary>
        public MCAPI(Action<string> logger, Action<Action> callOnMainThread)
        {
            mServer = new SocketServer();
            mServer.OnReceive += PayloadReceived;
            mServer.Init(mMessages, callOnMainThread, logger);
            mLogger = logger;

            InitTelemetryTypes();
            mServer.OnStart = (string s) => 
            {
                ClientConnected?.Invoke(this, new ClientConnectedEventArgs(s));
            };

            // Pending requests are dropped without error callbacks, and encryption is disabled so
            // the next connection starts in plain text.
            mServer.OnClose = (string closedIp) =>
            {
                OnWebSocketClose(closedIp);
                mReqIDToInterpreter.Clear();
                mEncryption.Disable();
            };
            mCallOnMainThread = callOnMainThread;
            // Only mUpdateCallbacks is signalled through UpdateComplete, and that happens at the
            // end of each main-thread pass.
            mUpdateMessages = new BackgroundUpdate(100, UpdateMessages, false);
            mUpdateCallbacks = new BackgroundUpdate(100, UpdateCallbacks, true);
        }

        /// <summary>
        /// Stops both background updates and nulls them; UpdateCallbacks checks for null before
        /// signalling.
        /// </summary>
        ~MCAPI()
        {
            mUpdateMessages.UnInit();
            mUpdateCallbacks.UnInit();
            mUpdateMessages = mUpdateCallbacks = null;
        }

        /// <summary>
        /// Reference-counts subscriptions per wire name, so only the first subscriber sends
        /// MCSubscribe. For example, two Subscribe(ChunkLoad) calls raise the count to 1 and then
        /// 2, and only the first sends. The count rises even if the send fails.
        /// </summary>
        public void Subscribe( TelemetryType telemetryEvent )
        {
            string telemType = GetTelemetryString( telemetryEvent );
            int telemCount;
            mSubscribedTelemetry.TryGetValue( telemType, out telemCount );
            ++telemCount;
            mSubscribedTelemetry[telemType] = telemCount;

            if ( telemCount == 1)
            {
                MCJson.MCSubscribe sub = new MCJson.MCSubscribe(telemType);
                SendText(sub.Serialize());
            }
        }

        /// <summary>
        /// Only the call that brings the count to 0 sends MCUnSubscribe. A count that drops below
        /// zero is logged but still stored, so a later Subscribe from -1 reaches 0 rather than 1
        /// and sends nothing.
        /// </summary>
        public void UnSubscribe( TelemetryType telemetryEvent )
        {
            string telemType = GetTelemetryString(telemetryEvent);
            int telemCount;
            mSubscribedTelemetry.TryGetValue(telemType, out telemCount);
            --telemCount;
            mSubscribedTelemetry[telemType] = telemCount;

            if (telemCount == 0)
            {
                MCJson.MCUnSubscribe sub = new MCJson.MCUnSubscribe(telemType);
                SendText(sub.Serialize());
            }
            else if( telemCount < 0)
            {
                Log("More un-subscribes than subscribes for " + telemType + ", subscribers: " + telemCount);
            }
        }

        public void RegisterShouldAccept(SocketServer.ShouldAcceptConnection callback)
        {
            mServer.RegisterShouldAccept(callback);
        }

        public void UnregisterShouldAccept(SocketServer.ShouldAcceptConnection callback)
        {
            mServer.UnregisterShouldAccept(callback);
        }

        /// <summary>
        /// The interpreter is registered under the request id before sending, so a reply can always
        /// find it. Its callback deserializes the reply as ExpectedReturn and raises OnMessage with
        /// the original message. Reusing a request id overwrites the earlier entry.
        /// </summary>
        public void SendMessage<ExpectedReturn>( MCMessage message )
        {
            MCJson.MCRequest request = message.GetMCRequest();
            mReqIDToInterpreter[request.header.requestId] = new Interpreter( (string response) => { InterpretPayload<ExpectedReturn>(response, message); }, message );
            SendAndSocketCheck(request, message);
        }

        /// <summary>
        /// Registers a null callback, so a successful reply only clears the pending entry, while a
        /// failure still raises OnMessageError.
        /// </summary>
        public void SendMessage( MCMessage message )
        {
            MCJson.MCRequest request = message.GetMCRequest();
            mReqIDToInterpreter[request.header.requestId] = new Interpreter( null, message );
            SendAndSocketCheck(request, message);
        }

        public void CloseWebsocket(string ip) {
            mServer.Close(ip);
        }

        /// <summary>
        /// Picks the first interface that is up and has a gateway, and returns its first
        /// non-loopback IPv4 unicast address. It returns null when no interface qualifies.
        /// </summary>
        public string LookupMyIPv4()
        {
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                var properites = n.GetIPProperties();
                if (properites.GatewayAddresses.Count() == 0 || n.OperationalStatus != OperationalStatus.Up)
                    continue;

                foreach (IPAddressInformation ip in properites.UnicastAddresses)
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip.Address))
                        return ip.Address.ToString();
            }

            return null;
        }

        /// <summary>
        /// When no address is found, null concatenates as empty, giving just ":" plus the port, for
        /// example ":8080".
        /// </summary>
        public string LookupWebsocketEndpoint()
        {
            return LookupMyIPv4() + ":" + WebSocketPort;
        }


        /// <summary>
        /// Must be called on the main thread. The generated public key and salt go out in an
        /// EnableEncryptionRequest at high priority, and the salt stays on that request object.
        /// When the reply arrives, PayloadReceived reads the salt back from the request to finish
        /// the exchange.
        /// </summary>
        public void BeginKeyExchange(out string publicKey, out string salt)
        {
            CompanionApp.Get().AssertMainThread();
            mEncryption.BeginDHExchange(out publicKey, out salt);
            mEncryptionRequestInProgress = true;
            MCMessage.Send(new EnableEncryptionRequest(publicKey, salt), MCRequestPriority.High, 0f, null);
        }

        /// <summary>
        /// Dequeues one item at a time under the lock and parses it outside the lock, so the queue
        /// stays available to writers while a payload is processed. The loop stops once the queue
        /// is empty.
        /// </summary>
        private void UpdateMessages()
        {
            using (new ProfileBlock("Process Messages"))
            {
                while (true)
                {
                    SocketServer.SocketMessage itemToProcess = null;
                    lock (mMessages)
                    {
                        if (mMessages.Count == 0)
                            break;
                        itemToProcess = mMessages.Dequeue() as SocketServer.SocketMessage;
                    }
                    PayloadReceived(itemToProcess.type, itemToProcess.bytes);
                }
            }
        }

        /// <summary>
        /// The work is posted to the main thread, so every queued OnMessage and OnMessageError
        /// handler runs there.
        /// </summary>
        private void UpdateCallbacks()
        {
            // Pass this over to main thread.
            mCallOnMainThread((Action)(() =>
            {
                const int kProcessMaxOnUpdate = 100;
                int count = kProcessMaxOnUpdate;
                while (true)
                {
                    lock (mMessageCallbacks)
                    {
                        // The post-decrement compares 100, 99 and so on down to 0 before it sees
                        // -1, so up to 101 callbacks run per pass. Anything left waits for the
                        // next pass.
                        if (mMessageCallbacks.Count == 0 || (count--) < 0)
                            break;
                        Action item = mMessageCallbacks.Dequeue() as Action;
                        item();
                    }
                }
                // Null-conditional because the finalizer may already have cleared the field.
                mUpdateCallbacks?.UpdateComplete();
            }));
        }

        /// <summary>
        /// On a failed broadcast the pending entry is removed so PendingRequests stays accurate.
        /// The NotConnected error goes through the callback queue so it fires on the main thread
        /// like other errors.
        /// </summary>
        private void SendAndSocketCheck(MCJson.MCRequest request, MCMessage message)
        {
            if ( !SendText(request.Serialize()) )
            {
                Interpreter temp = null;
                mReqIDToInterpreter.TryRemove(request.header.requestId, out temp);

                // Queue it for execution.
                Action errorCallback = (Action)(() => { OnMessageError(message, MessageError.NotConnected); });
                mMessageCallbacks.Enqueue( errorCallback );
            }
        }

        /// <summary>
        /// Returns whatever Broadcast reports. Text is encrypted first only while encryption is
        /// enabled.
        /// </summary>
        private bool SendText(string text)
        {
            bool sendSuccess = false;
            if (mEncryption.Enabled)
            {
                sendSuccess = mServer.Broadcast(mEncryption.Encrypt(text));
            }
            else
            {
                sendSuccess = mServer.Broadcast(text);
            }
            return sendSuccess;
        }

        /// <summary>
        /// Builds the reverse map from the forward one, so the two always agree. Invalid is never
        /// added, so GetTelemetryString(Invalid) yields null.
        /// </summary>
        private void InitTelemetryTypes()
        {
            mTelemToString[TelemetryType.PlayerTravelled] = "PlayerTransform";
            mTelemToString[TelemetryType.ChunkChange] = "ChunkChanged";
            mTelemToString[TelemetryType.ChunkLoad] = "ChunkLoaded";
            mTelemToString[TelemetryType.ChunkUnLoad] = "ChunkUnloaded";
            mTelemToString[TelemetryType.PlayerJoin] = "PlayerJoin";
            mTelemToString[TelemetryType.PlayerLeave] = "PlayerLeave";
            mTelemToString[TelemetryType.PlayerMessage] = "PlayerMessage";
            mTelemToString[TelemetryType.GameSessionComplete] = "MultiplayerRoundEnd";

            foreach(var kvp in mTelemToString)
            {
                mStringToTelem[kvp.Value] = kvp.Key;
            }
        }

        private string GetTelemetryString( TelemetryType type )
        {
            string telemEvent;
            mTelemToString.TryGetValue(type, out telemEvent);
            return telemEvent;
        }

        private TelemetryType GetTelemetryType(string name)
        {
            TelemetryType telemEvent = TelemetryType.Invalid;
            // Unknown names are read as Invalid, which is logged as unhandled.
            if (name != null && !mStringToTelem.TryGetValue(name, out telemEvent))
            {
                // A failed TryGetValue sets the out value to default(TelemetryType), which is
                // PlayerTravelled, so Invalid has to be assigned again. A null name skips the
                // lookup and keeps the initial Invalid.
                telemEvent = TelemetryType.Invalid;
            }
            return telemEvent;
        }

        private void Log(string message)
        {
            mLogger(message);
        }

        /// <summary>
        /// Deserializes as ExpectedType and casts with as. If ExpectedType is not an MCResponse the
        /// cast yields null, which is logged, and OnMessage is not raised.
        /// </summary>
        private void InterpretPayload<ExpectedType>(string message, MCMessage request)
        {
            MCJson.MCResponse payload = JsonConvert.DeserializeObject<ExpectedType>(message) as MCJson.MCResponse;
            if (payload == null)
            {
                Log("Type cast in InterpretPayload didn't work, likely expected wrong type");
                return;
            }

            OnMessage(payload.ToMessage(), request);
        }

        /// <summary>
        /// Passes null as the request, because telemetry is not tied to any outgoing message.
        /// </summary>
        private void CallbackTelemetryEvent<TelemType>(string payload)
        {
            MCJson.MCResponse castedPayload = JsonConvert.DeserializeObject<TelemType>(payload) as MCJson.MCResponse;
            OnMessage(castedPayload.ToMessage(), null);
        }

        /// <summary>
        /// Maps the event name to its typed response class. Unknown names fall to Invalid and are
        /// only logged.
        /// </summary>
        private void InterpretTelemetryPayload( string payload, string telemName )
        {
            TelemetryType telemType = GetTelemetryType(telemName);
            switch (telemType)
            {
                case TelemetryType.PlayerTravelled:
                    CallbackTelemetryEvent<MCJson.MCPlayerTravelled>(payload);
                    break;
                case TelemetryType.ChunkChange:
                    CallbackTelemetryEvent<MCJson.MChunkChange>(payload);
                    break;
                case TelemetryType.ChunkLoad:
                    CallbackTelemetryEvent<MCJson.MCChunkLoad>(payload);
                    break;
                case TelemetryType.ChunkUnLoad:
                    CallbackTelemetryEvent<MCJson.MCChunkUnload>(payload);
                    break;
                case TelemetryType.PlayerJoin:
                    CallbackTelemetryEvent<MCJson.MCPlayerJoin>(payload);
                    break;
                case TelemetryType.PlayerLeave:
                    CallbackTelemetryEvent<MCJson.MCPlayerLeave>(payload);
                    break;
                case TelemetryType.PlayerMessage:
                    CallbackTelemetryEvent<MCJson.MCPlayerMessage>(payload);
                    break;
                case TelemetryType.GameSessionComplete:
                    CallbackTelemetryEvent<MCJson.MCGameSessionComplete>(payload);
                    break;
                default:
                    Log("Unhandled telemetry type: " + telemName);
                    break;
            }

        }

        /// <summary>
        /// Text frames are plain UTF-8. Binary frames are treated as ciphertext and decrypted only
        /// while encryption is on; otherwise they are dropped.
        /// </summary>
        private void PayloadReceived(WebSocketMessageType type, byte[] rawMessage)
        {
            string message;
            if (type == WebSocketMessageType.Text)
            {
                message = System.Text.Encoding.UTF8.GetString(rawMessage);
            }
            else if (mEncryption.Enabled)
            {
                message = mEncryption.Decrypt(rawMessage);
            }
            else
            {
                // message of no use, discard
                return;
            }

            MCJson.BaseResponse result;
            try
            {
                result = JsonConvert.DeserializeObject<MCJson.BaseResponse>(message);
            }
            catch ( JsonException )
            {
                // A payload that is not valid JSON triggers a high-priority CloseRequest instead
                // of further processing.
                var msg = new CloseRequest();
                MCMessage.Send(msg, MCRequestPriority.High, 0f, null);
                return;
            }


            // ExtractInterpreter returns null for errors and for replies with no pending request,
            // having already queued any error callback. Event messages need no interpreter, so
            // they still reach the last branch.
            Interpreter interpreter = ExtractInterpreter(result);
            // Completes the key exchange using the peer's public key from the reply and the salt
            // kept on the original request. Only after that is the request's own callback queued.
            if (interpreter != null && result.header.messagePurpose == MCJson.MCMessagePurpose.ResponseWSEncrypt)
            {
                try
                {
                    MCJson.MCEnableEncryptionResponse response = JsonConvert.DeserializeObject<MCJson.MCEnableEncryptionResponse>(message);
                    EnableEncryptionRequest request = interpreter.Request as EnableEncryptionRequest;
                    mEncryption.CompleteDHExchange(response.body.publicKey, request.Salt);
                }
                catch (Exception)
                {
                    // Queue it for execution.
                    Action failCallback = (Action)(() => { OnMessageError(interpreter.Request, new MessageError(MessageError.ExecutionFail, "")); });
                    mMessageCallbacks.Enqueue(failCallback);
                    return;
                }

                mEncryptionRequestInProgress = false;

                // Queue it for execution.
                Action callback = (Action)(() => { if (interpreter.CallbackFunc != null) interpreter.CallbackFunc(message); });
                mMessageCallbacks.Enqueue(callback);
            }
            else if (interpreter != null && result.header.messagePurpose == MCJson.MCMessagePurpose.ResponseCommand)
            {
                Action callback = (Action)(() => { if (interpreter.CallbackFunc != null) interpreter.CallbackFunc(message); });
                mMessageCallbacks.Enqueue(callback);
            }
            else if ( result.header.messagePurpose == MCJson.MCMessagePurpose.ResponseEvent || result.header.messagePurpose == "chat" )
            {
                Action callback;
                if ( result.header.eventName == null || result.header.eventName == "")
                    callback = (Action)(() => { InterpretTelemetryPayload(message, result.body.eventName); });
                else
                    callback = (Action)(() => { InterpretTelemetryPayload(message, result.header.eventName); });

                mMessageCallbacks.Enqueue(callback);
            }
        }

        /// <summary>
        /// Returns the pending interpreter only for a successful reply to a known request. A reply
        /// with a missing body, or with the closing status code, returns before removal, so its
        /// entry stays pending. A nonzero status removes the entry, logs it and queues
        /// OnMessageError. An error-purpose reply with status 0 removes the entry and returns null
        /// without any callback.
        /// </summary>
        private Interpreter ExtractInterpreter( MCJson.BaseResponse res )
        {
            Interpreter interpreter = null;
            string requestName = "Unknown";
            if (res.header != null && mReqIDToInterpreter.TryGetValue(res.header.requestId, out interpreter))
            {
                requestName = interpreter.Request.GetType().Name;
            }

            if ( res.body == null)
            {
                Log("Payload with no body received from request: " + requestName);
                return null;
            }

            // A body carrying this status is ignored entirely and produces no log or callback.
            const int kWebSocketClosing = 131075;
            if (res.body.statusCode == kWebSocketClosing)
            {
                return null;
            }

            if (interpreter != null)
            {
                // We'll process this entry here.
                Interpreter temp = null;
                mReqIDToInterpreter.TryRemove(res.header.requestId, out temp);
            }

            if (res.body.statusCode != 0)
            {
                Log("Command Response Error: " + res.body.statusMessage + " from request: " + requestName);

                if (interpreter != null)
                {
                    // Queue it for execution.
                    Action errorCallback = (Action)(() => { OnMessageError(interpreter.Request, new MessageError(res.body.statusCode, res.body.statusMessage)); });
                    mMessageCallbacks.Enqueue(errorCallback);
                }

                return null;
            }
            
            if (res.header.messagePurpose == MCJson.MCMessagePurpose.ResponseError)
            {
                return null;
            }

            return interpreter;
        }

        /// <summary>
        /// Pairs an outgoing message with the optional parser that turns its reply text into an
        /// OnMessage call.
        /// </summary>
        private class Interpreter
        {
            public delegate void Callback(string response);

            public Interpreter(Callback callback, MCMessage message)
            {
                CallbackFunc = callback;
                Request = message;
            }
                
            public Callback CallbackFunc { get; set; }
            public MCMessage Request { get; set; }
        }

        /// <summary>
        /// Carries the string the server passes to OnStart when a client connects.
        /// </summary>
        public class ClientConnectedEventArgs : EventArgs
        {
            public string Message;
            public ClientConnectedEventArgs(string s)
            {
                Message = s;
            }
        }

        private bool mEncryptionRequestInProgress = false;
        private SocketServer mServer;
        private Action<string> mLogger;
        private Encryption mEncryption = new Encryption();
        /// <summary>
        /// Keyed by the request header's requestId. Entries are added in SendMessage and removed in
        /// SendAndSocketCheck, ExtractInterpreter and on close.
        /// </summary>
        private ConcurrentDictionary<string, Interpreter> mReqIDToInterpreter = new ConcurrentDictionary<string, Interpreter>();
        /// <summary>
        /// Subscriber count per wire event name; only the transitions to 1 and to 0 send anything
        /// over the socket.
        /// </summary>
        private Dictionary<string, int> mSubscribedTelemetry = new Dictionary<string, int>();
        private Dictionary<TelemetryType, string> mTelemToString = new Dictionary<TelemetryType, string>();
        private Dictionary<string, TelemetryType> mStringToTelem = new Dictionary<string, TelemetryType>();
        /// <summary>
        /// Raw socket messages handed to the server in the constructor and drained by
        /// UpdateMessages.
        /// </summary>
        private Queue mMessages = Queue.Synchronized(new Queue());
        /// <summary>
        /// Actions queued from socket handling and run on the main thread by UpdateCallbacks.
        /// </summary>
        private Queue mMessageCallbacks = Queue.Synchronized(new Queue());
        private BackgroundUpdate mUpdateMessages;
        private BackgroundUpdate mUpdateCallbacks;
        private Action<Action> mCallOnMainThread;
    }
}

/*
 * Connects one MCAPI to one controller. The constructor hooks the API's message, error and close
 * events. HandleMessage looks at the runtime type of each incoming message and calls the one
 * delegate set for that type. A reply is passed with its request, cast to the matching request
 * class; an event is passed on its own. Subscribe records each telemetry type it asks the API for,
 * and UnInit uses that record to unsubscribe and then unhook the three API events. Delegates left
 * null are skipped, so a controller sets only the ones it needs.
 */
using System;
using System.Collections.Generic;

namespace CompanionApp
{
    /// <summary>
    /// Hooks one MCAPI and hands each message to the delegate named for its type: replies come
    /// with the request they answer, events alone. Every controller keeps its own subscriber and
    /// lets go of it with UnInit.
    /// </summary>
    public class MCAPISubscriber
    {
        // Replies
        public Action<ChunkResponse, ChunkRequest> OnChunkResponse { get; set; }
        public Action<LoadedChunksResponse, LoadedChunksRequest> OnGetLoadedChunks { get; set; }
        public Action<TimeResponse, TimeRequest> OnTimeResponse { get; set; }
        public Action<PlayersResponse, PlayersRequest> OnPlayersResponse { get; set; }
        public Action<PlayerQueryResponse, PlayerQueryRequest> OnPlayerQueryResponse { get; set; }
        public Action<GetSpawnResponse, GetSpawnRequest> OnGetSpawnResponse { get; set; }
        public Action<GetFixedInvResponse, GetFixedInvRequest> OnGetFixedInvResponse { get; set; }
        public Action<GetGameRuleResponse, GetGameRuleRequest> OnGetGameRuleResponse { get; set; }
        public Action<GetAbilityResponse, GetAbilityRequest> OnGetAbilityResponse { get; set; }
        public Action<GetGlobalPauseResponse, GetGlobalPauseRequest> OnGetGlobalPauseResponse { get; set; }
        public Action<GetImmutableWorldResponse, GetImmutableWorldRequest> OnGetImmutableWorldResponse { get; set; }
        public Action<ExecuteResponse, ExecuteRequest> OnExecuteResponse { get; set; }
        public Action<ClientInfoResponse, ClientInfoRequest> OnClientInfoResponse { get; set; }
        public Action<ServerInfoResponse, ServerInfoRequest> OnServerInfoResponse { get; set; }
        public Action<EnableEncryptionResponse, EnableEncryptionRequest> OnEnableEncryptionResponse { get; set; }

        // Events
        public Action<PlayerTravelled> OnPlayerTravelled { get; set; }
        public Action<ChunkChanged> OnChunkChanged { get; set; }
        public Action<ChunkLoaded> OnChunkLoaded { get; set; }
        public Action<ChunkUnloaded> OnChunkUnloaded { get; set; }
        public Action<PlayerJoin> OnPlayerJoin { get; set; }
        public Action<PlayerLeave> OnPlayerLeave { get; set; }
        public Action<PlayerMessage> OnPlayerMessage { get; set; }
        public Action<GameSessionComplete> OnGameSessionComplete { get; set; }

        /// <summary>
        /// Runs after a message that changes the player list has reached its own handlers.
        /// </summary>
        public Action OnPlayersChanged { get; set; }

        /// <summary>
        /// Receives the failed request and the API's error unchanged, through HandleMessageError.
        /// </summary>
        public MCAPI.MCMessageErrorCallback OnMessageError { get; set; }
        public Action<string> OnWebSocketClose { get; set; }

        /// <summary>
        /// Asks the API for its count on every read; the subscriber keeps no count of its own.
        /// </summary>
        public int PendingRequests { get { return mAPI.PendingRequests; } }

        private MCAPI mAPI;
        private Action<string> mLogger;
        /// <summary>
        /// Telemetry types in the order they were subscribed. Duplicates are kept, so a type
        /// subscribed twice is also unsubscribed twice in UnInit.
        /// </summary>
        private List<MCAPI.TelemetryType> mSubscribed = new List<MCAPI.TelemetryType>();

        public MCAPISubscriber(MCAPI api, Action<string> logger)
        {
            mAPI = api;
            mLogger = logger;
            // From here on the API holds delegates to this instance's handlers. They stay attached
            // until UnInit removes them.
            mAPI.OnMessage += HandleMessage;
            mAPI.OnMessageError += HandleMessageError;
            mAPI.OnWebSocketClose += HandleWebSocketClose;
        }

        public void Subscribe(MCAPI.TelemetryType telemetryEvent)
        {
            // The API call comes first, so a type is recorded only if mAPI.Subscribe returns
            // without throwing.
            mAPI.Subscribe(telemetryEvent);
            mSubscribed.Add(telemetryEvent);
        }

        /// <summary>
        /// Undoes the constructor and every Subscribe. The delegate properties keep their values;
        /// only the link to the API is cut.
        /// </summary>
        public void UnInit()
        {
            foreach (var telemetryEvent in mSubscribed)
            {
                mAPI.UnSubscribe(telemetryEvent);
            }
            // Clearing means a second UnInit sends no unsubscribe calls, though it still runs the
            // three event removals.
            mSubscribed.Clear();
            mAPI.OnMessage -= HandleMessage;
            mAPI.OnMessageError -= HandleMessageError;
            mAPI.OnWebSocketClose -= HandleWebSocketClose;
        }

        /// <summary>
        /// The request is null when the API passes none, and the 'as' casts below also give null
        /// when it has a different type than expected. Handlers must therefore accept a null
        /// request.
        /// </summary>
        private void HandleMessage(MCMessage message, MCMessage request)
        {
            bool playersChanged = false;
            try
            {
                // The first matching case wins. A message whose type has no case matches nothing
                // and is dropped without a log entry, and playersChanged stays false for it.
                switch (message)
                {
                    case ChunkResponse res: OnChunkResponse?.Invoke(res, request as ChunkRequest); break;
                    case LoadedChunksResponse res: OnGetLoadedChunks?.Invoke(res, request as LoadedChunksRequest); break;
                    case TimeResponse res: OnTimeResponse?.Invoke(res, request as TimeRequest); break;
                    // Example: a PlayersResponse first goes to OnPlayersResponse, if set. The flag
                    // then causes OnPlayersChanged to run after it, even when OnPlayersResponse is
                    // null.
                    case PlayersResponse res: OnPlayersResponse?.Invoke(res, request as PlayersRequest); playersChanged = true; break;
                    case PlayerQueryResponse res: OnPlayerQueryResponse?.Invoke(res, request as PlayerQueryRequest); playersChanged = true; break;
                    case GetSpawnResponse res: OnGetSpawnResponse?.Invoke(res, request as GetSpawnRequest); break;
                    case GetFixedInvResponse res: OnGetFixedInvResponse?.Invoke(res, request as GetFixedInvRequest); break;
                    case GetGameRuleResponse res: OnGetGameRuleResponse?.Invoke(res, request as GetGameRuleRequest); break;
                    case GetAbilityResponse res: OnGetAbilityResponse?.Invoke(res, request as GetAbilityRequest); break;
                    case GetGlobalPauseResponse res: OnGetGlobalPauseResponse?.Invoke(res, request as GetGlobalPauseRequest); break;
                    case GetImmutableWorldResponse res: OnGetImmutableWorldResponse?.Invoke(res, request as GetImmutableWorldRequest); break;
                    case ExecuteResponse res: OnExecuteResponse?.Invoke(res, request as ExecuteRequest); break;
                    case ClientInfoResponse res: OnClientInfoResponse?.Invoke(res, request as ClientInfoRequest); break;
                    case ServerInfoResponse res: OnServerInfoResponse?.Invoke(res, request as ServerInfoRequest); break;
                    case EnableEncryptionResponse res: OnEnableEncryptionResponse?.Invoke(res, request as EnableEncryptionRequest); break;
                    case PlayerTravelled evt: OnPlayerTravelled?.Invoke(evt); break;
                    // Loaded and unloaded are kinds of changed, so they are matched first.
                    case ChunkLoaded evt: OnChunkLoaded?.Invoke(evt); break;
                    case ChunkUnloaded evt: OnChunkUnloaded?.Invoke(evt); break;
                    case ChunkChanged evt: OnChunkChanged?.Invoke(evt); break;
                    case PlayerJoin evt: OnPlayerJoin?.Invoke(evt); playersChanged = true; break;
                    case PlayerLeave evt: OnPlayerLeave?.Invoke(evt); playersChanged = true; break;
                    case PlayerMessage evt: OnPlayerMessage?.Invoke(evt); break;
                    case GameSessionComplete evt: OnGameSessionComplete?.Invoke(evt); break;
                }

                // This sits inside the try, so if the type-specific handler throws,
                // OnPlayersChanged is not called for that message.
                if (playersChanged)
                {
                    OnPlayersChanged?.Invoke();
                }
            }
            catch (Exception e)
            {
                // A failing handler must not stop the API's callback queue.
                mLogger("Handler for " + message?.GetType().Name + " failed: " + e.Message);
            }
        }

        /// <summary>
        /// This handler and the close handler only forward their arguments. They are separate
        /// methods so UnInit can remove exactly the delegates the constructor added.
        /// </summary>
        private void HandleMessageError(MCMessage request, MCAPI.MessageError error)
        {
            OnMessageError?.Invoke(request, error);
        }

        private void HandleWebSocketClose(string endpoint)
        {
            OnWebSocketClose?.Invoke(endpoint);
        }
    }
}

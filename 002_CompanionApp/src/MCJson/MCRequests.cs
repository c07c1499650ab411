using System;
using Newtonsoft.Json;

namespace CompanionApp.MCJson
{
    /// <summary>
    /// Purpose of a websocket message. In this context, purpose means what we as the client want from the server.
    ///     It is almost never equal to the "purpose" you might expect when it comes into your code because we have
    ///     to converse with MC in its deployment language.
    /// </summary>
    public class MCMessagePurpose
    {
        /// <summary>
        /// We want the server to run a command and give us some info. This request is always paired with a "command" field
        ///     in its body.
        /// </summary>
        public static readonly string RequestCommand = "commandRequest";

        /// <summary>
        /// We want the server to tell us whenever a specific event occurs.
        /// </summary>
        public static readonly string RequestSubscribe = "subscribe";

        /// <summary>
        /// We want the server to stop telling us when a specific event occurs.
        /// </summary>
        public static readonly string RequestUnsubscribe = "unsubscribe";

        /// <summary>
        /// The server is responding to our <see cref="RequestCommand"/> with the associated information we asked
        ///     for and will be paired with a command specific body. For the associated purpose of this response, see
        ///     <see cref="MCMessageType.Response"/>.
        /// </summary>
        public static readonly string ResponseCommand = "commandResponse";

        /// <summary>
        /// The server is responding to a <see cref="MCEnableEncryptionRequest"/> with the associated public key.
        /// </summary>
        public static readonly string ResponseWSEncrypt = "ws:encrypt";

        /// <summary>
        /// The server had a problem somewhere along the line and this error is being sent to us.
        /// </summary>
        public static readonly string ResponseError = "error";

        /// <summary>
        /// The server is telling us that an event we have subscribed to has occurred.
        /// </summary>
        public static readonly string ResponseEvent = "event";

        /// <summary>
        /// The server is telling us someone has said something in chat.
        /// </summary>
        public static readonly string ResponseChat = "chat";
    }

    /// <summary>
    /// Websocket messages are one of two types: request, or response. A server generally never sends a request,
    ///     and a client will not send a response. This is why request and response are merely an alias for their purpose.
    /// </summary>
    public class MCMessageType
    {
        /// <summary>
        /// The string values match MCMessagePurpose.RequestCommand and ResponseCommand exactly, so
        /// changing one set without the other breaks the pairing.
        /// </summary>
        public static readonly string Request = "commandRequest";
        public static readonly string Response = "commandResponse";
    }

    /// <summary>
    /// Header type used for all websocket messages. Immediately tells us what kind of body we should be expecting.
    /// </summary>
    public class MCHeader
    {
        /// <summary>
        /// Autogenererated requestId that's used so we can pair requests and responses.
        /// </summary>
        public string requestId = Guid.NewGuid().ToString();

        /// <summary>
        /// Name of the event this message refers to, empty by default.
        /// </summary>
        public string eventName = "";

        /// <summary>
        /// Purpose of this message. Is the MC equivalent to the MIME Content-Type header. See <see cref="MCMessagePurpose"/>
        ///     for a list of possible values.
        /// </summary>
        public string messagePurpose = MCMessagePurpose.RequestCommand;

        /// <summary>
        /// Version of the body field required and what it should contain. Currently 1 is the only version used.
        /// </summary>
        public int version = 1;

        /// <summary>
        /// The type of this message. As we are the one's making and sending requests, this should always be a request.
        /// </summary>
        public string messageType = MCMessageType.Request;
    }

    /// <summary>
    /// Chat origin used in all command requests. Denotes the source of the request.
    /// </summary>
    public class MCOrigin
    {
        /// <summary>
        /// Only available value is 'player'.
        /// </summary>
        public string type = "player";
    }

    /// <summary>
    /// Body format used in all websocket requests, contains a command line as well as other required fields.
    /// </summary>
    public class MCReqBody
    {
        /// <summary>
        /// Command being sent to the server. Format is exactly the same as its in-game counterpart.
        /// </summary>
        public string commandLine;

        /// <summary>
        /// Indicator of where the command comes from, should always be 'player'.
        /// </summary>
        public MCOrigin origin = new MCOrigin();

        /// <summary>
        /// Version of the command being sent, defines what it might contain.
        /// </summary>
        public int version = 1;

        /// <summary>
        /// Message field, empty by default.
        /// </summary>
        public string message = "";

        /// <summary>
        /// The command is stored verbatim; callers are responsible for putting arguments in the
        /// order and spacing the game expects.
        /// </summary>
        public MCReqBody(string command)
        {
            commandLine = command;
        }
    }

    /// <summary>
    /// Base of every message that crosses the websocket, in either direction.
    /// </summary>
    public abstract class MCObject
    {
    }

    /// <summary>
    /// Contains a websocket command with header and body sections. Sent to server to request new information.
    /// </summary>
    public class MCRequest : MCObject
    {
        /// <summary>
        /// Each new request gets a fresh header, so every request carries its own requestId for
        /// matching the reply.
        /// </summary>
        public MCHeader header = new MCHeader();

        /// <summary>
        /// Serializes this request into a JSON string to send to the MC server.
        /// </summary>
        public virtual string Serialize()
        {
            // Serializes the runtime type, so the body field declared on each subclass is included
            // even though it is not on this base.
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// Base type for all websocket messages received from the server. Converts itself into an app message.
    /// </summary>
    public abstract class MCResponse : MCObject
    {
        /// <summary>
        /// Left unset here and filled by deserialization; it is null until the JSON has been parsed
        /// into this object.
        /// </summary>
        public MCHeader header;

        /// <summary>
        /// Each response type maps its own body onto an app message; callers dispatch on the header
        /// before choosing which type to parse into.
        /// </summary>
        public abstract MCMessage ToMessage();
    }

    /// <summary>
    /// Sends a basic 'say message' command to the server, chat broadcasted to all connected users.
    /// </summary>
    public class SayRequest : MCRequest
    {
        public MCReqBody body;

        public SayRequest(string message)
        {
            body = new MCReqBody("say " + message);
        }
    }

    /// <summary>
    /// Sends a 'tell playerName message' command to the server, to only get chat to a single user.
    /// </summary>
    public class TellRequest : MCRequest
    {
        public MCReqBody body;

        public TellRequest(string toName, string message)
        {
            // No quoting is added, so a name containing a space would split into extra command
            // arguments.
            body = new MCReqBody("tell " + toName + " " + message);
        }
    }

    /// <summary>
    /// Asks the server for the data of a single chunk in the given dimension.
    /// </summary>
    public class MCChunkRequest : MCRequest
    {
        public MCReqBody body;
        
        public MCChunkRequest(string dimension, int chunkX, int chunkZ, int height)
        {
            // Arguments appear in the order dimension, x, z, height, matching the getchunkdata
            // command layout.
            body = new MCReqBody(String.Format("getchunkdata {0} {1} {2} {3}", dimension, chunkX, chunkZ, height));
        }
    }

    /// <summary>
    /// Asks the server for all chunks loaded in a dimension. Parameter is what dimension we should look in.
    /// </summary>
    public class MCGetLoadedChunks : MCRequest
    {
        public MCReqBody body;
        
        public MCGetLoadedChunks(string dimension)
        {
            body = new MCReqBody("getchunks " + dimension);
        }
    }

    /// <summary>
    /// A large class used when subscribing to events. Since adding more events at a later date is plausible
    ///     without restructuring (and updates to already thin library code) I have made a generic subscribe
    ///     class header that only allows for the eventName parameter, but does not pre-render the entire event
    ///     body properties object.
    /// </summary>
    public class MCSubscribe : MCRequest
    {
        public SubBody body = new SubBody();

        public MCSubscribe(string eventName)
        {
            // Subscriptions must override the default commandRequest purpose, or the server would
            // treat the body as a command.
            header.messagePurpose = MCMessagePurpose.RequestSubscribe;
            body.eventName = eventName;
        }

        public class SubBody
        {
            public string eventName;
        }
    }
    
    /// <summary>
    /// A large class used when unsubscribing to events. Since adding more events at a later date is plausible
    ///     without restructuring (and updates to already thin library code) I have made a generic subscribe
    ///     class header that only allows for the eventName parameter, but does not pre-render the entire event
    ///     body properties object.
    /// </summary>
    public class MCUnSubscribe : MCRequest
    {
        public UnSubBody body = new UnSubBody();

        public MCUnSubscribe(string eventName)
        {
            header.messagePurpose = MCMessagePurpose.RequestUnsubscribe;
            body.eventName = eventName;
        }

        public class UnSubBody
        {
            public string eventName;
        }
    }

    /// <summary>
    /// Request for asking the current world time.
    /// </summary>
    public class MCTimeRequest : MCRequest
    {
        public MCReqBody body;

        public MCTimeRequest(string timeType)
        {
            body = new MCReqBody("time query " + timeType);
        }
    }

    /// <summary>
    /// Request for information regarding connected players
    /// </summary>
    public class MCPlayersRequest : MCRequest
    {
        public MCReqBody body = new MCReqBody("listd");
    }

    /// <summary>
    /// Request to teleport everyone, or a single user.
    /// </summary>
    public class MCTeleportRequest : MCRequest
    {
        public MCReqBody body;

        public MCTeleportRequest(BlockPos dest, string targetName)
        {
            // A null name targets every player through the @a selector; any other value, including
            // empty, is used as the target.
            if (targetName != null)
                body = new MCReqBody(String.Format("tp {0} {1}", targetName, dest));
            else
                body = new MCReqBody(String.Format("tp @a {0}", dest));
        }
    }

    /// <summary>
    /// Request to run querytarget against a selector. Only sends along cmdLine, Intended for targeting all clients
    ///     at once with the '@a' selector.
    /// </summary>
    public class MCQueryTarget : MCRequest
    {
        public MCReqBody body;

        public static MCQueryTarget AllPlayers()
        {
            return new MCQueryTarget {body = new MCReqBody("querytarget @a")};
        }
    }

    /// <summary>
    /// Request to change the current day time in Blocks
    /// </summary>
    public class MCSetTimeRequest : MCRequest
    {
        public MCReqBody body;

        public MCSetTimeRequest(int newTime)
        {
            body = new MCReqBody(String.Format("time set {0}", newTime));
        }
    }

    /// <summary>
    /// Request to find the blockPos of players spawn(s)
    /// </summary>
    public class MCGetSpawnRequest : MCRequest
    {
        public MCReqBody body;

        public MCGetSpawnRequest(string playerName)
        {
            if (playerName != null)
                body = new MCReqBody("getspawnpoint " + playerName);
            else
                body = new MCReqBody("getspawnpoint @a");
        }
    }

    /// <summary>
    /// Request to set an item in the client's fixed Inventory slot
    /// </summary>
    public class MCSetFixedInvSlot : MCRequest
    {
        public MCReqBody body;

        public MCSetFixedInvSlot(int slotNum, string itemName, int data)
        {
            body = new MCReqBody(String.Format("setfixedinvslot {0} {1} {2}", slotNum, itemName, data));
        }
    }

    /// <summary>
    /// Request to set how many slots the client's fixed Inventory has
    /// </summary>
    public class MCSetFixedInvSlotCount : MCRequest
    {
        public MCReqBody body;

        public MCSetFixedInvSlotCount(int newCount)
        {
            body = new MCReqBody(String.Format("setfixedinvslots {0}", newCount));
        }
    }

    /// <summary>
    /// Request to get the clients' fixed Inventories. Shorthand grabs from all
    /// </summary>
    public class MCGetFixedInvRequest : MCRequest
    {
        public MCReqBody body = new MCReqBody("getfixedinv");
    }

    /// <summary>
    /// Request to set the weather
    /// </summary>
    public class MCSetWeatherRequest : MCRequest
    {
        public MCReqBody body;

        public MCSetWeatherRequest(string type, int duration)
        {
            body = new MCReqBody(String.Format("weather {0} {1}", type, duration));
        }
    }

    /// <summary>
    /// Request to op a player
    /// </summary>
    public class MCOpRequest : MCRequest
    {
        public MCReqBody body;

        public MCOpRequest(string playerName)
        {
            body = new MCReqBody("op " + playerName);
        }
    }

    /// <summary>
    /// Request to de-op a player
    /// </summary>
    public class MCDeopRequest : MCRequest
    {
        public MCReqBody body;

        public MCDeopRequest(string playerName)
        {
            body = new MCReqBody("deop " + playerName);
        }
    }

    /// <summary>
    /// Request to kill a player
    /// </summary>
    public class MCKillRequest : MCRequest
    {
        public MCReqBody body;

        public MCKillRequest(string playerName)
        {
            body = new MCReqBody("kill " + playerName);
        }
    }

    /// <summary>
    /// Request an update to a player's ability
    /// </summary>
    public class MCAbilityRequest : MCRequest
    {
        public MCReqBody body;

        public MCAbilityRequest(string name, string ability, bool on)
        {
            // A bool formats as "True" or "False" with a capital letter, and that is what the
            // command receives.
            body = new MCReqBody(String.Format("ability {0} {1} {2}", name, ability, on));
        }
    }
    
    /// <summary>
    /// Request to get all player abilities
    /// </summary>
    public class MCGetAbilityRequest : MCRequest
    {
        public MCReqBody body;
        
        public MCGetAbilityRequest(string name)
        {
            body = new MCReqBody("ability " + name);
        }
    }

    /// <summary>
    /// Request to set the value of a game rule
    /// </summary>
    public class MCSetGameRuleRequest : MCRequest
    {
        public MCReqBody body;

        public MCSetGameRuleRequest(string rule, bool on)
        {
            body = new MCReqBody(String.Format("gamerule {0} {1}", rule, on));
        }
    }

    /// <summary>
    /// Request for the value of a game rule
    /// </summary>
    public class MCGetGameRuleRequest : MCRequest
    {
        public MCReqBody body;

        public MCGetGameRuleRequest(string rule)
        {
            // A null rule sends a bare gamerule, which asks for every rule instead of one.
            if (rule != null)
                body = new MCReqBody("gamerule " + rule);
            else
                body = new MCReqBody("gamerule");
        }
    }

    /// <summary>
    /// Request to turn on and off immutable world setting
    /// </summary>
    public class MCSetImmutableWorldRequest : MCRequest
    {
        public MCReqBody body;

        public MCSetImmutableWorldRequest(bool on)
        {
            body = new MCReqBody(String.Format("immutableworld {0}", on));
        }
    }
    
    /// <summary>
    /// Request for the state of immutable world
    /// </summary>
    public class MCGetImmutableWorldRequest : MCRequest
    {
        public MCReqBody body = new MCReqBody("immutableworld");
    }

    /// <summary>
    /// Request for the game to run a command with output on the server that isn't included in the API
    /// </summary>
    public class MCExecuteRequest : MCRequest
    {
        public MCReqBody body;

        public MCExecuteRequest(string toExecute)
        {
            body = new MCReqBody(toExecute);
        }
    }

    /// <summary>
    /// Request Client's Companion Protocol version
    /// </summary>
    public class MCClientInfoRequest : MCRequest
    {
        public MCReqBody body = new MCReqBody("geteduclientinfo");
    }
    
    /// <summary>
    /// Request Server's Companion Protocol version
    /// </summary>
    public class MCServerInfoRequest : MCRequest
    {
        public MCReqBody body = new MCReqBody("geteduserverinfo");
    }
    
    /// <summary>
    /// request to close the websocket
    /// </summary>
    public class MCCloseRequest : MCRequest
    {
        public MCReqBody body = new MCReqBody("closewebsocket");
    }

    /// <summary>
    /// Request to set global pause
    /// </summary>
    public class MCSetGlobalPauseRequest : MCRequest
    {
        public MCReqBody body;

        public MCSetGlobalPauseRequest(bool isPaused)
        {
            body = new MCReqBody(String.Format("globalpause {0}", isPaused));
        }
    }

    /// <summary>
    /// request for the state of globalpause
    /// </summary>
    public class MCGetGlobalPauseRequest : MCRequest
    {
        public MCReqBody body = new MCReqBody("globalpause");
    }

    /// <summary>
    /// Request to enable encryption with a given public key
    /// </summary>
    public class MCEnableEncryptionRequest : MCRequest
    {
        public MCReqBody body;

        public MCEnableEncryptionRequest(string publicKey, string salt)
        {
            // Key and salt are each wrapped in double quotes so they travel as single arguments; a
            // value that itself contains a quote would end the argument early.
            body = new MCReqBody("enableencryption \"" + publicKey + "\" \"" + salt + "\"");
        }
    }
}

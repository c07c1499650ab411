/*
 * Turns JSON messages received from the server into app messages. Each MCResponse subclass is a
 * deserialization target whose public body field mirrors the incoming JSON body, and its ToMessage
 * reads that body to build the matching MCMessage subtype. Several bodies carry a second JSON
 * document as a string in details or data, which is parsed again through JsonUtils.ParseAs or
 * JsonConvert.DeserializeObject. The chunk response decodes a run-length and back-reference
 * encoded 16 by 16 colour and height map. ToMessage reads body without null checks, so
 * deserialization must have filled body before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CompanionApp.MCJson
{
    public class JsonUtils
    {
        /// <summary>
        /// Wraps JsonConvert.DeserializeObject so the value comes back through an out parameter,
        /// letting callers declare it inline with out var; the JSON literal null yields null and
        /// malformed JSON throws.
        /// </summary>
        public static void ParseAs<ParsedType>(string json, out ParsedType result)
        {
            result = JsonConvert.DeserializeObject<ParsedType>(json);
        }
        
        public class JsonVec3
        {
            /// <summary>
            /// Builds a new Vec3 from the three deserialized floats on every access, turning an {x,
            /// y, z} JSON object into the app's vector type.
            /// </summary>
            public Vec3 Vec => new Vec3(x, y, z);

            public float x;
            public float y;
            public float z;
        }
    }
    
    /// <summary>
    /// All responses are subject to one of two purposes. RequestCommand is the standard. Used in all responses.
    ///     Server has returned an error or has pushed an event on its own. This class is only used internally to send
    ///     error messages to a specific handler.
    /// </summary>
    class BaseResponse : MCResponse
    {
        /// <summary>
        /// Produces no app message; the status code, event name and status message of an error are
        /// only reachable through body.
        /// </summary>
        public override MCMessage ToMessage()
        {
            return null;
        }
        
        public ErrorBody body;

        public class ErrorBody
        {
            public int statusCode;
            public string eventName;
            public string statusMessage;
        }
    }
    
    public class MCChunkResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            // A chunk is 16 by 16 columns, so both arrays hold 256 entries, filled in the order
            // the tokens arrive.
            const int width = 16;
            const int sqArea = width * width;

            var message = new ChunkResponse();
            message.Heights = new int[sqArea];
            message.Pixels = new int[sqArea];
            // Quote characters are stripped first so the payload splits on commas into tokens of
            // the form value or value*count.
            body.data = body.data.Replace("\"", "");
            var pixels = body.data.Split(',');

            var iter = 0;

            // Maps the column index at which a six-character token was decoded to its value, so a
            // later token can repeat that value by naming the index instead of resending the
            // characters.
            var base64 = new Dictionary<int, ulong>();
            foreach (var pixelsOrChar in pixels)
            {
                var parts = pixelsOrChar.Split('*');
                var pixelOrChar = parts[0];
                // A suffix *n makes the value fill n+1 columns; without it the count is 0 and one
                // column is filled. Example: a six-character token with *2 at the start fills
                // columns 0, 1 and 2 and is stored under key 0, and a following token 0 copies the
                // same value into column 3.
                var repeatCount = parts.Count() == 2 ? int.Parse(parts[1]) : 0;

                ulong val;
                if (pixelOrChar.Length == 6)
                {
                    // Appending == pads the six characters to a valid eight-character Base64
                    // group, which decodes to exactly four bytes read as one UInt32 in the
                    // platform's byte order.
                    val = BitConverter.ToUInt32(Convert.FromBase64String(pixelOrChar + "=="), 0);
                    base64[iter] = val;
                }
                else
                {
                    // Any other token is a decimal column index; it must name an index where a
                    // six-character token was stored, or the lookup throws KeyNotFoundException.
                    val = base64[int.Parse(pixelOrChar)];
                }
                
                // The low 24 bits are the colour, with alpha forced to 0xFF so every pixel is
                // opaque, and the top byte is the height, 0 to 255. Because alpha sets the sign
                // bit, each stored pixel int is negative.
                ulong pixel = (val & (ulong) 0xffffff) | 0xff000000;
                ulong h = (val & (ulong) 0xff000000) >> 24;

                // The iter bound drops anything past the 256th column instead of overrunning the
                // arrays; columns the tokens never reach stay 0.
                for (var i = 0; i < repeatCount + 1 && iter < sqArea; i++)
                {
                    message.Pixels[iter] = (int) pixel;
                    message.Heights[iter] = (int) h;
                    iter++;
                }
            }
            
            return message;
        }
        
        public ChunkBody body;

        public class ChunkBody
        {
            public string data;
        }
    }

    public class MCLoadedChunksResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            // data holds a JSON array of number arrays; the first and second numbers of each inner
            // array become one ChunkPos, in list order, and an empty array gives an empty
            // LoadedChunks.
            JsonUtils.ParseAs<List<List<int>>>(body.data,
                out var list);

            var message = new LoadedChunksResponse();

            var size = list.Count;
            message.LoadedChunks = new ChunkPos[size];

            for (var i = 0; i < size; i++)
            {
                var entry = list[i];
                message.LoadedChunks[i] = new ChunkPos(entry[0], entry[1]);
            }

            return message;
        }

        public LoadedBody body;

        public class LoadedBody
        {
            public string data;
        }
    }

    public class MCTimeResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            // Every non-digit character is removed before parsing, so a body of Time is 1200
            // becomes 1200. A minus sign is removed as well and separate numbers are joined, so
            // Day 3, time 40 parses as 340, and a body with no digits throws FormatException.
            var rgx = new Regex("[^\\d]");
            return new TimeResponse(int.Parse(rgx.Replace(body.body, "")));
        }

        public TimeBody body;

        public class TimeBody
        {
            public string body;
        }
    }

    public class MCPlayersResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            var message = new PlayersResponse();
            // The comma-separated players string only decides how many players are built; names
            // and ids come from details matched by position, so details.result needs at least that
            // many entries or indexing throws.
            var idList = body.players.Split(new[]{','}, StringSplitOptions.RemoveEmptyEntries);
            message.Players = new Player[idList.Count()];
            
            // details arrives as a JSON object wrapped in leading and trailing # and * characters;
            // trimming both ends leaves text that parses into Details.
            JsonUtils.ParseAs<PlayersBody.Details>(body.details.TrimStart('#', '*').TrimEnd('#', '*'), out var details);

            for (var i = 0; i < idList.Count(); i++)
            {
                message.Players[i] = new Player(details.result[i].name, details.result[i].uuid);
                // The colour arrives as hex text and is stored as its decimal text, e.g. ff0000
                // becomes 16711680.
                message.Players[i].Color = int.Parse(details.result[i].color, System.Globalization.NumberStyles.AllowHexSpecifier).ToString();
            }
            
            message.MaxPlayers = body.maxPlayerCount;
            return message;
        }

        public PlayersBody body;

        public class PlayersBody
        {
            public int currentPlayerCount;
            public int maxPlayerCount;
            public string players;
            public string details;

            public class Details
            {
                public string command;
                public List<Result> result;

                public class Result
                {
                    public string color;
                    public string name;
                    public decimal randomId;
                    public string uuid;
                }
            }
        }
    }

    public class MCQueryPlayersResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            var message = new PlayerQueryResponse();

            JsonUtils.ParseAs<List<QueryBody.Info>>(body.details,
                out var queryList);

            var size = queryList.Count;
            message.Players = new Player[size];

            for (var i = 0; i < size; i++)
            {
                var info = queryList[i];
                // Query results carry no name, so each Player gets an empty name; yaw, position
                // and the numeric dimension cast to MCDimension come from the matching Info.
                var player = new Player("", info.uniqueId);
                player.YRot = info.yRot;
                player.position = info.position.Vec;
                player.Dimension = (MCDimension) info.dimension;
                message.Players[i] = player;
            }

            return message;
        }

        public QueryBody body;

        public class QueryBody
        {
            public string details;

            public class Info
            {
                public string uniqueId;
                public float yRot;
                public JsonUtils.JsonVec3 position;
                public int dimension;
            }
        }
    }
    
    public class MCGetSpawnResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            var message = new GetSpawnResponse();

            JsonUtils.ParseAs<List<SpawnBody.SpawnInfo>>(body.details,
                out var spawnList);

            // Players and Respawns are parallel arrays: index i of both comes from the same spawn
            // entry, and each player carries only its id.
            var size = spawnList.Count;
            message.Players = new Player[size];
            message.Respawns = new BlockPos[size];

            for (var i = 0; i < size; i++)
            {
                var info = spawnList[i];
                message.Players[i] = new Player("", info.playerId);
                message.Respawns[i] = info.position;
            }

            return message;
        }

        public SpawnBody body;

        public class SpawnBody
        {
            public string details;

            public class SpawnInfo
            {
                public string playerId;
                public BlockPos position;
            }
        }
    }
    
    public class MCGetFixedInvResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            var message = new GetFixedInvResponse();

            JsonUtils.ParseAs<List<FixedBody.Item>>(body.details,
                out var fixedList);

            // An empty list returns early with Count 0, and ItemNames and ItemAuxs are not
            // assigned by this method.
            if (fixedList.Count == 0)
            {
                message.Count = 0;
                return message;
            }
            
            var size = fixedList.Count;
            message.ItemNames = new string[size];
            message.ItemAuxs = new int[size];

            for (var i = 0; i < size; i++)
            {
                var item = fixedList[i];
                // A JSON null entry gives aux 0 and a null name instead of throwing, so later
                // entries keep their index.
                message.ItemAuxs[i] = item?.aux ?? 0;
                message.ItemNames[i] = item?.name;
            }
            
            return message;
        }
        
        public FixedBody body;

        public class FixedBody
        {
            public string details;

            public class Item
            {
                public string name;
                public int aux;
            }
        }
    }

    public class MCGetGameRuleResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            var message = new GetGameRuleResponse();

            // The untyped DeserializeObject returns a JObject for a JSON object, which implements
            // IDictionary<string, JToken>; every MCGameRule is looked up by its converted name and
            // only rules present in the JSON are written to Rules.
            var dictionary = JsonConvert.DeserializeObject(body.details) as IDictionary<string, JToken>;
            foreach (MCGameRule rule in System.Enum.GetValues(typeof(MCGameRule)))
            {
                if (dictionary.TryGetValue(GameRuleToString.Convert(rule), out var t))
                {
                    message.Rules[rule] = t.ToObject<bool>();
                }
            }
            
            return message;
        }

        public RuleBody body;
        
        public class RuleBody
        {
            public string details;
        }
    }

    public class MCGetAbilityResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            var message = new GetAbilityResponse();
            var abilities = new PlayerAbilities();
            message.Abilities = abilities;
            
            // Each of the three abilities is read independently, so one missing key affects only
            // that ability.
            var dictionary = JsonConvert.DeserializeObject(body.details) as IDictionary<string, JToken>;
            abilities.Muted = ReadAbility(MCAbility.Muted, dictionary);
            abilities.MayFly = ReadAbility(MCAbility.MayFly, dictionary);
            abilities.WorldBuilder = ReadAbility(MCAbility.WorldBuilder, dictionary);

            return message;
        }

        private bool ReadAbility(MCAbility ability, IDictionary<string, JToken> dic)
        {
            // The && short-circuits, so a missing key yields false without converting any token.
            return dic.TryGetValue(AbilityToString.Convert(ability), out var t) && t.ToObject<bool>();
        }
        
        public AbilityBody body;
        
        public class AbilityBody
        {
            public string details;
        }
    }

    public class MCGetImmutableWorldResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            return new GetImmutableWorldResponse
            {
                IsImmutable = body.value
            };
        }

        public ImmutableWorldBody body;
        
        public class ImmutableWorldBody
        {
            public bool value;
        }
    }

    public class MCExecuteResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            // Only the status message is kept from an execute response.
            return new ExecuteResponse
            {
                StatusMessage = body.statusMessage
            };
        }

        public ExecBody body;
        
        public class ExecBody
        {
            public string statusMessage;
        }
    }
    
    public class MCClientInfoResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            // clientuuid maps to HostId and playersessionuuid to SessionID; the other fields keep
            // their names.
            return new ClientInfoResponse
            {
                TenantId = body.tenantId,
                HostId = body.clientuuid,
                SessionID = body.playersessionuuid,
                UserID = body.userId,
                IsHost = body.isHost,
                CompanionProtocolVersion = body.companionProtocolVersion,
                IsEdu = body.isEdu
            };
        }
        
        public TenancyBody body;
        
        public class TenancyBody
        {
            public string tenantId;
            public string clientuuid;
            public string userId;
            public string playersessionuuid;
            public bool isHost;
            public bool isEdu;
            public uint companionProtocolVersion;
        }
    }

    public class MCServerInfoResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            return new ServerInfoResponse
            {
                CompanionProtocolVersion = body.companionProtocolVersion
            };
        }
        
        public TenancyBody body;
        
        public class TenancyBody
        {
            public uint companionProtocolVersion;
        }
    }

    public class MCCloseResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            return new CloseResponse();
        }
        
        public CloseBody body;
        
        /// <summary>
        /// The message is built without reading body, so this type declares no fields.
        /// </summary>
        public class CloseBody
        {
        }
    }

    public class MCSetGlobalPauseResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            return new SetGlobalPauseResponse();
        }

        public PauseBody body;

        public class PauseBody
        {
        }
    }

    public class MCGetGlobalPauseResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            return new GetGlobalPauseResponse
            {
                IsPaused = body.isPaused
            };
        }
        
        public PauseBody body;
        
        public class PauseBody
        {
            public bool isPaused;
        }
    }

    public class MCEnableEncryptionResponse : MCResponse
    {
        public override MCMessage ToMessage()
        {
            // Passes the public key from the encrypt response through unchanged.
            return new EnableEncryptionResponse
            {
                PublicKey = body.publicKey
            };
        }

        public EncryptBody body;

        public class EncryptBody
        {
            public string publicKey;
        }
    }
}

/*
 * Deserialization targets for events the server pushes: player travel, join and leave, chat
 * messages, chunk changes and game-session end. Each body derives from MCTelBody, and several add
 * a properties object derived from MCTelProps with shared session fields, but ToMessage builds its
 * app message from body.player, body.chunk or the chat fields rather than from properties.
 * MCChunkLoad and MCChunkUnload reuse the body of MChunkChange and differ only in the message type
 * they produce.
 */
using Newtonsoft.Json;

namespace CompanionApp.MCJson
{
    /// <summary>
    /// Common session fields carried by telemetry events; the subclasses below add event-specific
    /// fields, and no ToMessage in this file reads any of them.
    /// </summary>
    public class MCTelProps
    {
        public int Biome;
        public string Build;
        public bool Cheevos;
        public string ClientId;
        public int Dim;
        public string Flavor;
        public int gameMode;
        public int Mode;
        public string MultiplayerCorrelationId;
        public string Plat;
        public string ServerId;
        public string UserId;
        public bool vrMode;
        public string WorldType;
    }
    
    public class MCTelBody
    {
        public string EventName;
    }
    
    public class MCPlayerTravelled : MCResponse
    {
        public override MCMessage ToMessage()
        {
            // A new app Player is built from body.player, copying name, id, position as a new
            // Vec3, yaw, dimension and colour; the colour is copied as received, whereas
            // MCPlayerJoin converts it from hex.
            var message = new PlayerTravelled(new Player(body.player.Name, body.player.ID)
            {
                position = new Vec3(body.player.position.X, body.player.position.Y, body.player.position.Z),
                YRot = body.player.YRot,
                Dimension = body.player.Dimension,
                Color = body.player.Color
            });
            return message;
        }

        public TravelBody body;
        
        public class TravelBody : MCTelBody
        {
            public TravelProps properties;
            public TravelMeasure measurements;
            public Player player;
            
            public class TravelProps : MCTelProps
            {
                public float PosX;
                public float PosY;
                public float PosZ;
                public string PlayerId;
                public float PlayerYRot;
                public int Dimension;
            }

            public class TravelMeasure
            {
            }
        }
    }
    
    public class MChunkChange : MCResponse
    {
        public override MCMessage ToMessage()
        {
            // Chunk coordinates are copied as they arrive and the integer dimension is cast to
            // MCDimension without a range check, so an unknown value becomes an unnamed enum
            // value.
            var message = new ChunkChanged
            {
                ChunkX = body.chunk.x,
                ChunkZ = body.chunk.z,
                Dimension = (MCDimension) body.chunk.dimension
            };
            return message;
        }

        public ChangeBody body;
        
        public class ChangeBody : MCTelBody
        {
            public Chunk chunk;
        }

        public class Chunk
        {
            public int dimension;
            public int x;
            public int z;
        }
    }

    // ReSharper disable once InconsistentNaming
    public class MCChunkLoad : MChunkChange
    {
        /// <summary>
        /// Overrides only the produced message type; the body is inherited, so load and unload
        /// events are read with the same JSON shape.
        /// </summary>
        public override MCMessage ToMessage()
        {
            var message = new ChunkLoaded
            {
                ChunkX = body.chunk.x,
                ChunkZ = body.chunk.z,
                Dimension = (MCDimension) body.chunk.dimension
            };
            return message;
        }
    }
    
    // ReSharper disable once InconsistentNaming
    public class MCChunkUnload : MChunkChange
    {
        /// <summary>
        /// Same mapping as MCChunkLoad, but produces ChunkUnloaded.
        /// </summary>
        public override MCMessage ToMessage()
        {
            var message = new ChunkUnloaded
            {
                ChunkX = body.chunk.x,
                ChunkZ = body.chunk.z,
                Dimension = (MCDimension) body.chunk.dimension
            };
            return message;
        }
    }
    
    public class MCPlayerJoin : MCResponse
    {
        public override MCMessage ToMessage()
        {
            // Join events send the colour as hex text; it is parsed and stored as decimal text,
            // e.g. ff0000 becomes 16711680, and text that is not hex throws FormatException.
            var player = new Player(body.player.Name, body.player.ID)
            {
                position = new Vec3(body.player.position.X, body.player.position.Y, body.player.position.Z),
                YRot = body.player.YRot,
                Color = int.Parse(body.player.Color, System.Globalization.NumberStyles.HexNumber).ToString(),
                Dimension = body.player.Dimension
            };
            return new PlayerJoin(player);
        }

        public JoinBody body;
        
        public class JoinBody : MCTelBody
        {
            public JoinProps properties;
            public Player player;

            public class JoinProps : MCTelProps
            {
                public string PlayerId;
                public string PlayerName;
                public float PosX;
                public float PosY;
                public float PosZ;
                public float PlayerYRot;
                public string PlayerColor;
                public int Dimension;
            }
        }
    }

    public class MCPlayerLeave : MCResponse
    {
        public override MCMessage ToMessage()
        {
            // Only name and id are kept; position and other player fields are not read for a
            // leave.
            return new PlayerLeave(new Player(body.player.Name, body.player.ID));
        }

        public LeaveBody body;
        
        public class LeaveBody : MCTelBody
        {
            public LeaveProps properties;
            public Player player;
            
            public class LeaveProps : MCTelProps
            {
                public string PlayerId;
            }
        }
    }
    
    /// <summary>
    /// Deserialization class for Player messages in the chat.
    /// </summary>
    public class MCPlayerMessage : MCResponse
    {
        public override MCMessage ToMessage()
        {
            PlayerMessage.MessageType messageType;
            // The match is exact and case-sensitive; any type outside the five listed throws
            // NotSupportedException, so a new chat type needs both a case here and a
            // PlayerMessage.MessageType value.
            switch (body.type)
            {
                case "say":
                    messageType = PlayerMessage.MessageType.Say;
                    break;
                case "tell":
                    messageType = PlayerMessage.MessageType.Tell;
                    break;
                case "chat":
                    messageType = PlayerMessage.MessageType.Chat;
                    break;
                case "me":
                    messageType = PlayerMessage.MessageType.Me;
                    break;
                case "title":
                    messageType = PlayerMessage.MessageType.Title;
                    break;
                default:
                    throw new System.NotSupportedException("Unknown chat message type: " + body.type);
            }

            // receiver stays null when the JSON has no receiver; sender and receiver become
            // Players with empty ids because only names arrive.
            Player receiver = null;
            if (body.receiver != null)
            {
                receiver = new Player(body.receiver, "");
            }
            
            var message = new PlayerMessage(new Player(body.sender, ""), receiver, messageType, body.message);
            return message;
        }

        public MessageBody body;
        
        public class MessageBody
        {
            public string type;
            public string sender;
            public string receiver;
            public string message;
        }
    }

    /// <summary>
    /// Deserialization class for game session complete responses.
    /// </summary>
    public class MCGameSessionComplete : MCResponse
    {
        public override MCMessage ToMessage()
        {
            // The message is built without reading body, so none of the end-of-session properties
            // reach GameSessionComplete.
            return new GameSessionComplete();
        }
        
        public EndBody body;
            
        public class EndBody : MCTelBody
        {
            public EndProps properties;
                
            public class EndProps : MCTelProps
            {
                public string RoundId;
                public int SectionId;
                public int MatchTypeId;
                public uint DifficultyLevelId;
                public int ExitStatusId;
            }
        }
    }
}

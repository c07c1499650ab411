/*
 * Defines the request objects the app hands to the request handler, each turning its stored
 * arguments into a wire-level MCRequest through GetMCRequest. Requests that expect a reply derive
 * from Request with the response type as the generic argument, while commands with no reply derive
 * from RequestOneWay. Enum arguments such as dimension, weather, time type and ability become
 * strings either in the constructor or inside GetMCRequest. GetMCRequest reads only stored fields,
 * so it can be called more than once on the same request.
 */
using System;
using CompanionApp.MCJson;
using Newtonsoft.Json;

namespace CompanionApp
{
    //Messages

    public class ChunkRequest : Request<MCJson.MCChunkResponse>
    {
        /// <summary>
        /// Holds the dimension already converted to its string form by the constructors.
        /// </summary>
        public string dimension;
        public int chunkX;
        public int chunkZ;
        public int height;
        
        /// <summary>
        /// Only height and dimension are taken here; chunkX and chunkZ stay at zero unless the
        /// public fields are set afterwards.
        /// </summary>
        public ChunkRequest( int height_, MCDimension dim = MCDimension.Overworld )
        {
            this.height = height_;
            this.dimension = DimensionToString.Convert( dim );
        }
        /// <summary>
        /// Example: ChunkRequest(3, -2) targets chunk (3, -2) in the overworld with the default
        /// height of 255.
        /// </summary>
        public ChunkRequest( int chunkX_, int chunkZ_, int height_=255, MCDimension dimension_ = MCDimension.Overworld )
        {
            this.chunkX = chunkX_;
            this.chunkZ = chunkZ_;
            this.height = height_;
            this.dimension = DimensionToString.Convert( dimension_ );
        }

        public override MCRequest GetMCRequest()
        {
            // Reads the public fields at call time, so changes made after construction show up in
            // the built message.
            return new MCChunkRequest( dimension, chunkX, chunkZ, height);
        }
    }

    public class LoadedChunksRequest : Request<MCJson.MCLoadedChunksResponse>
    {
        /// <summary>
        /// Converted once in the constructor, whereas TimeRequest converts its enum each time the
        /// message is built.
        /// </summary>
        private string mDimension;

        public LoadedChunksRequest( MCDimension dimension = MCDimension.Overworld )
        {
            mDimension = DimensionToString.Convert( dimension );
        }

        public override MCRequest GetMCRequest()
        {
            return new MCGetLoadedChunks( mDimension );
        }
    }

    public class TimeRequest : Request<MCJson.MCTimeResponse>
    {
        private MCTimeType mTimeType;

        public TimeRequest( MCTimeType timeType )
        {
            mTimeType = timeType;
        }

        public override MCRequest GetMCRequest()
        {
            // The time type is turned into its string only here, at build time.
            return new MCTimeRequest( TimeTypeToString.Convert( mTimeType ) );
        }
    }

    public class PlayersRequest : Request<MCJson.MCPlayersResponse>
    {
        public override MCRequest GetMCRequest()
        {
            return new MCPlayersRequest();
        }
    }

    public class TeleportRequest : RequestOneWay
    {
        private BlockPos mDest;
        private Player mTarget;

        public TeleportRequest( Player target, BlockPos dest )
        {
            mDest = dest;
            mTarget = target;
        }

        public override MCRequest GetMCRequest()
        {
            // A null target yields a null name instead of throwing a NullReferenceException.
            return new MCTeleportRequest( mDest, mTarget?.Name );
        }
    }

    public class PlayerQueryRequest : Request<MCJson.MCQueryPlayersResponse>
    {
        public override MCRequest GetMCRequest()
        {
            // Reuses the all-players query target as the message rather than a dedicated request
            // type.
            return MCQueryTarget.AllPlayers();
        }
    }

    public class SayRequest : RequestOneWay
    {
        private string mMessage;

        public SayRequest( string message )
        {
            mMessage = message;
        }

        public override MCRequest GetMCRequest()
        {
            // Fully qualified because, inside this class, the bare name SayRequest would resolve
            // to this class rather than the MCJson type.
            return new MCJson.SayRequest( mMessage );
        }
    }

    public class TellRequest : RequestOneWay
    {
        private string mMessage;
        private string mPlayer;

        public TellRequest( string player, string message )
        {
            mMessage = message;
            mPlayer = player;
        }

        public override MCRequest GetMCRequest()
        {
            // Qualified for the same reason as in SayRequest; player and message keep the
            // constructor's order.
            return new MCJson.TellRequest( mPlayer, mMessage );
        }
    }

    public class SetTimeRequest : RequestOneWay
    {
        private int mNewTime;

        public SetTimeRequest( int newTime )
        {
            mNewTime = newTime;
        }

        public override MCRequest GetMCRequest()
        {
            // No range checking is done here; the time value is passed exactly as given.
            return new MCJson.MCSetTimeRequest( mNewTime );
        }
    }

    public class GetSpawnRequest : Request<MCJson.MCGetSpawnResponse>
    {
        private string mPlayerName;
        public GetSpawnRequest( string playerName )
        {
            mPlayerName = playerName;
        }
        public override MCRequest GetMCRequest()
        {
            return new MCJson.MCGetSpawnRequest( mPlayerName );
        }
    }

    public class SetFixedInvSlotRequest : RequestOneWay
    {
        private string mItemName;
        private int mSlot;
        private int mData;

        /// <summary>
        /// data defaults to 0 when omitted.
        /// </summary>
        public SetFixedInvSlotRequest( string itemName, int slot, int data = 0 ) 
        {
            mItemName = itemName;
            mSlot = slot;
            mData = data;
        }

        public override MCRequest GetMCRequest()
        {
            // Argument order differs from the constructor: slot comes first here, then item name,
            // then data.
            return new MCSetFixedInvSlot( mSlot, mItemName, mData );
        }
    }

    public class SetFixedInvSlotCountRequest : RequestOneWay
    {
        private int mSlotCount;

        public SetFixedInvSlotCountRequest( int newCount )
        {
            mSlotCount = newCount;
        }

        public override MCRequest GetMCRequest()
        {
            // The count is passed unchanged, with no bounds check.
            return new MCSetFixedInvSlotCount( mSlotCount );
        }
    }

    public class GetFixedInvRequest : Request<MCJson.MCGetFixedInvResponse>
    {
        public override MCRequest GetMCRequest()
        {
            return new MCGetFixedInvRequest();
        }
    }

    public class SetWeatherRequest : RequestOneWay
    {
        private MCWeatherType mType;
        private int mDuration;

        public SetWeatherRequest( MCWeatherType type, int duration )
        {
            mType = type;
            mDuration = duration;
        }

        public override MCRequest GetMCRequest()
        {
            // Weather type becomes its string name at build time; duration is passed unchanged.
            return new MCSetWeatherRequest( WeatherTypeToString.Convert( mType ), mDuration );
        }
    }

    public class OpRequest : RequestOneWay
    {
        private string Name;

        public OpRequest( string playerName )
        {
            Name = playerName;
        }

        public override MCRequest GetMCRequest()
        {
            return new MCOpRequest( Name );
        }
    }

    public class DeopRequest : RequestOneWay
    {
        private string Name;

        public DeopRequest( string playerName )
        {
            Name = playerName;
        }

        public override MCRequest GetMCRequest()
        {
            return new MCDeopRequest( Name );
        }
    }

    public class KillRequest : RequestOneWay
    {
        private string mPlayerName;

        public KillRequest( string playerName )
        {
            mPlayerName = playerName;
        }

        public override MCRequest GetMCRequest()
        {
            return new MCKillRequest( mPlayerName );
        }
    }

    public class AbilityRequest : RequestOneWay
    {
        private string mPlayerName;
        private MCAbility mAbility;
        private bool mOn;

        public AbilityRequest( string playerName, MCAbility ability, bool on )
        {
            mPlayerName = playerName;
            mAbility = ability;
            mOn = on;
        }

        public override MCRequest GetMCRequest()
        {
            // The ability enum becomes its string name at build time, and mOn is passed through as
            // the on or off flag.
            return new MCAbilityRequest( mPlayerName, AbilityToString.Convert( mAbility ), mOn );
        }
    }

    public class GetAbilityRequest : Request<MCJson.MCGetAbilityResponse>
    {
        /// <summary>
        /// Public for reading, unlike the private fields of the other requests, so code holding the
        /// request can see which player it queried.
        /// </summary>
        public string PlayerName { get; private set; }

        public GetAbilityRequest( string playerName )
        {
            PlayerName = playerName;
        }
        public override MCRequest GetMCRequest()
        {
            return new MCGetAbilityRequest( PlayerName );
        }
    }
}

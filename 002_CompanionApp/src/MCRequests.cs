/*
 * Holds the request classes the app sends, the response and event message classes it carries,
 * plain value types, and converters from enums to lowercase keywords. Each request stores its
 * constructor arguments and builds the matching MCJson request object in GetMCRequest. Deriving
 * from Request<T> ties a request to a response type, and deriving from RequestOneWay ties it to
 * none. Every converter returns null for any enum value it has no case for. The response and event
 * classes only hold properties, except PlayerMessage, which also builds a display prefix and
 * parsed text.
 */
using System;
using System.Collections.Generic;
using CompanionApp.MCJson;
using static CompanionApp.Utilities;

namespace CompanionApp
{
	#region Requests
	/// <summary>
	/// Carries a rule keyword and an on/off value with no response type; a rule that
	/// GameRuleToString has no case for, such as All, reaches MCSetGameRuleRequest as a null name.
	/// </summary>
	public class SetGameRuleRequest : RequestOneWay
	{
		MCGameRule mRule;
		bool mOn;


		public SetGameRuleRequest(MCGameRule rule, bool on)
		{
			mRule = rule;
			mOn = on;
		}

		public override MCRequest GetMCRequest()
		{
			return new MCSetGameRuleRequest(GameRuleToString.Convert(mRule), mOn);
		}
	}

	public class GetGameRuleRequest : Request<MCGetGameRuleResponse>
	{
		MCGameRule mRule;		

		public GetGameRuleRequest(MCGameRule rule)
		{
			mRule = rule;
		}

		public override MCRequest GetMCRequest()
		{
			// MCGameRule.All is sent as a null rule name, which marks it apart from single-rule
			// queries; any other rule sends its keyword, e.g. Pvp becomes "pvp".
			return new MCGetGameRuleRequest((mRule == MCGameRule.All) ? null : GameRuleToString.Convert(mRule));
		}
	}

	public class SetImmutableWorldRequest : RequestOneWay
	{
		bool mOn;

		public SetImmutableWorldRequest(bool on)
		{
			mOn = on;
		}

		public override MCRequest GetMCRequest()
		{
			return new MCSetImmutableWorldRequest(mOn);
		}
	}

	public class GetImmutableWorldRequest : Request<MCGetImmutableWorldResponse>
	{
		public override MCRequest GetMCRequest()
		{
			return new MCGetImmutableWorldRequest();
		}
	}

	public class ExecuteRequest : Request<MCExecuteResponse>
	{
		string mToExecute;

		public string Command
		{
			get		// e.g. "tp"
			{
				// A null command string throws NullReferenceException here, because Trim is called
				// on it.
				String toReturn = mToExecute;
				// Trimming before the cut keeps leading spaces from giving an empty command, e.g.
				// "  say hi" becomes "say hi" and then "say"; text with no inner space comes back
				// whole and trimmed.
				toReturn = toReturn.Trim();
				if (toReturn.IndexOf(' ') >= 0)
				{
					// Cut off at the first space: e.g "tp 123 456 789" -> "tp"
					toReturn = toReturn.Remove(toReturn.IndexOf(' '), toReturn.Length - toReturn.IndexOf(' '));
				}

				return toReturn;
			}
		}

		public ExecuteRequest(string toExecute)
		{
			mToExecute = toExecute;
		}

		/// <summary>
		/// The full text, arguments included, is sent; Command yields just the first word of it.
		/// </summary>
		public override MCRequest GetMCRequest()
		{
			return new MCExecuteRequest(mToExecute);
		}
	}

	public class ClientInfoRequest : Request<MCClientInfoResponse>
	{
		public override MCRequest GetMCRequest()
		{
			return new MCClientInfoRequest();
		}
	}

	public class ServerInfoRequest : Request<MCServerInfoResponse>
	{
		public override MCRequest GetMCRequest()
		{
			return new MCServerInfoRequest();
		}
	}

	public class CloseRequest : Request<MCCloseResponse>
	{
		public override MCRequest GetMCRequest()
		{
			return new MCCloseRequest();
		}
	}

	public class SetGlobalPauseRequest : Request<MCSetGlobalPauseResponse>
	{
		bool mIsPaused;

		public SetGlobalPauseRequest(bool isPaused)
		{
			mIsPaused = isPaused;
		}

		public override MCRequest GetMCRequest()
		{
			return new MCSetGlobalPauseRequest(mIsPaused);
		}
	}

	public class GetGlobalPauseRequest : Request<MCGetGlobalPauseResponse>
	{
		public override MCRequest GetMCRequest()
		{
			return new MCGetGlobalPauseRequest();
		}
	}

	public class EnableEncryptionRequest : Request<MCEnableEncryptionResponse>
	{
		private string mPublicKey;
		/// <summary>
		/// Salt can be read back after construction while the public key cannot; both go to
		/// MCEnableEncryptionRequest exactly as given.
		/// </summary>
		public string Salt { get; }

		public EnableEncryptionRequest(string publicKey, string salt)
		{
			mPublicKey = publicKey;
			Salt = salt;
		}

		public override MCRequest GetMCRequest()
		{
			return new MCEnableEncryptionRequest(mPublicKey, Salt);
		}
	}
	#endregion

	#region Responses
	public class ChunkResponse : MCMessage
	{
		public int[] Pixels { get; set; }
		public int[] BlockIds { get; set; }
		public int[] Auxs { get; set; }
		public int[] Heights { get; set; }
	}

	public class LoadedChunksResponse : MCMessage
	{
		public ChunkPos[] LoadedChunks { get; set; }
	}

	public class TimeResponse : MCMessage
	{
		public int Time { get; set; }

		public TimeResponse(int time)
		{
			Time = time;
		}
	}

	public class PlayersResponse : MCMessage
	{
		public Player[] Players { get; set; }
		public int MaxPlayers { get; set; }
	}

	public class PlayerQueryResponse : MCMessage
	{
		public Player[] Players { get; set; }
	}
	#endregion

	#region MCMessages
	public class PlayerTravelled : MCMessage
	{
		public Player Player { get; set; }

		public PlayerTravelled(Player player)
		{
			this.Player = player;
		}
	}

	public class ChunkChanged : MCMessage
	{
		public int ChunkX { get; set; }
		public int ChunkZ { get; set; }
		public MCDimension Dimension { get; set; }
	}

	/// <summary>
	/// ChunkLoaded and ChunkUnloaded add no members, so only the runtime type tells loading from
	/// unloading; the chunk coordinates and dimension come from ChunkChanged.
	/// </summary>
	public class ChunkLoaded : ChunkChanged
	{
	}

	public class ChunkUnloaded : ChunkChanged
	{
	}

	public class PlayerJoin : MCMessage
	{
		public Player JoinedPlayer { get; set; }

		public PlayerJoin(Player player)
		{
			JoinedPlayer = player;
		}
	}

	public class PlayerLeave : MCMessage
	{
		public Player LeftPlayer { get; set; }

		public PlayerLeave(Player player)
		{
			LeftPlayer = player;
		}
	}

	public class PlayerMessage : MCMessage
	{
		public enum MessageType
		{
			Say,
			Tell,
			Chat,
			Me,
			Title,
		}

		public Player From { get; set; }
		public Player To { get; set; }
		public MessageType Type { get; set; }
		public string Message { get; set; }
		public List<TextParser.TextRange> ParsedTextList { get; set; }

		/// <summary>
		/// Tell and Title read To.Name as well as From.Name, so they throw NullReferenceException
		/// when To is null. Chat and Say give the same form, e.g. From "A" gives "A: ". Me gives "*
		/// A ".
		/// </summary>
		public string Prefix
		{
			get
			{
				switch (Type)
				{
					case MessageType.Chat:
						return $"{From.Name}: ";

					case MessageType.Tell:
						return $"[{From.Name} {Properties.Loc.chat_tells} {To.Name}]: ";

					case MessageType.Say:
						return $"{From.Name}: ";

					case MessageType.Me:
						return $"* {From.Name} ";

					// Title uses the literal English word "Title", whereas Tell takes its word
					// from the localized resources.
					case MessageType.Title:
						return $"[{From.Name} Title {To.Name}]: ";

					default:
						// Reached only if Type holds a value outside the five declared members,
						// e.g. an integer cast to MessageType.
						throw new NotImplementedException();
				}
			}
		}

		public PlayerMessage(Player from, Player to, MessageType type, string message)
		{
			From = from;
			To = to;
			Type = type;
			Message = message;
		}

		/// <summary>
		/// ParsedTextList stays null until this runs. Each call replaces the earlier parse of
		/// Message, using the given default format and color.
		/// </summary>
		public void ParseMessageFormatCodes(TextParser.FontFormat defaultFormat, ColorVal defaultColor)
		{
			ParsedTextList = Utilities.TextParser.ParseText(Message, defaultFormat, defaultColor);
		}
	}

	public class GameSessionComplete : MCMessage
	{
	}

	public class GetSpawnResponse : MCMessage
	{
		public Player[] Players { get; set; }
		public BlockPos[] Respawns { get; set; }
	}

	public class GetFixedInvResponse : MCMessage
	{
		public int[] ItemAuxs { get; set; }
		public String[] ItemNames { get; set; }
		public int Count { get; set; }
	}

	public class GetGameRuleResponse : MCMessage
	{
		/// <summary>
		/// Starts as an empty dictionary rather than null, so lookups work before any rule is
		/// added.
		/// </summary>
		public Dictionary<MCGameRule, bool> Rules { get; set; } = new Dictionary<MCGameRule, bool>();
	}

	public class GetAbilityResponse : MCMessage
	{
		/// <summary>
		/// These are public fields, not properties, unlike the other response classes.
		/// </summary>
		public PlayerAbilities Abilities;
		public Player Player;
	}

	public class GetImmutableWorldResponse : MCMessage
	{
		public bool IsImmutable { get; set; }
	}

	public class ExecuteResponse : MCMessage
	{
		public string StatusMessage { get; set; }
	}

	public class ClientInfoResponse : MCMessage
	{
		public string TenantId { get; set; }
		public string HostId { get; set; }
		public string SessionID { get; set; }
		public string UserID { get; set; }
		public bool IsHost { get; set; }
		public bool IsEdu { get; set; }
		public uint CompanionProtocolVersion { get; set; }
	}

	public class ServerInfoResponse : MCMessage
	{
		public uint CompanionProtocolVersion { get; set; }
	}

	public class CloseResponse : MCMessage
	{
	}

	public class SetGlobalPauseResponse : MCMessage
	{
	}

	public class GetGlobalPauseResponse : MCMessage
	{
		public bool IsPaused { get; set; }
	}

	public class EnableEncryptionResponse : MCMessage
	{
		public string PublicKey { get; set; }
	}
	#endregion

	#region Other Classes
	public class MCLevelInfo
	{
		public const int MaxHeight = 255;
	}

	public struct Vec3
	{
		public float X { get; set; }
		public float Y { get; set; }
		public float Z { get; set; }

		public Vec3(float inx, float iny, float inz)
		{
			X = inx;
			Y = iny;
			Z = inz;
		}
	}

	/// <summary>
	/// A block's whole coordinates; written "x y z" as command arguments.
	/// </summary>
	public struct BlockPos
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int Z { get; set; }

		public BlockPos(int inx, int iny, int inz)
		{
			X = inx;
			Y = iny;
			Z = inz;
		}

		/// <summary>
		/// Floor rounds toward negative infinity, so (-0.5, 64.9, 3.2) becomes block (-1, 64, 3); a
		/// plain cast would truncate -0.5 to 0 and pick the wrong block.
		/// </summary>
		public BlockPos(Vec3 pos) : this((int)Math.Floor(pos.X), (int)Math.Floor(pos.Y), (int)Math.Floor(pos.Z))
		{
		}

		public override string ToString()
		{
			return $"{X} {Y} {Z}";
		}
	}

	/// <summary>
	/// Holds only X and Z and no height, matching ChunkChanged's ChunkX and ChunkZ.
	/// </summary>
	public struct ChunkPos
	{
		public int X { get; set; }
		public int Z { get; set; }

		public ChunkPos(int inx, int inz)
		{
			X = inx;
			Z = inz;
		}
	}

	public class PlayerAbilities
	{
		public bool Muted { get; set; }
		public bool MayFly { get; set; }
		public bool WorldBuilder { get; set; }

		/// <summary>
		/// Copies the three flags into this instance, so anything holding this object sees the new
		/// values; a null argument throws NullReferenceException.
		/// </summary>
		public void CopyFrom(PlayerAbilities ab)
		{
			this.Muted = ab.Muted;
			this.MayFly = ab.MayFly;
			this.WorldBuilder = ab.WorldBuilder;
		}
	}

	public class Player
	{
		public String Name { get; set; }
		public String ID { get; set; }
		/// <summary>
		/// Vec3 is a struct, so this getter returns a copy; changing one coordinate means assigning
		/// a whole new Vec3.
		/// </summary>
		public Vec3 position { get; set; }
		public float YRot { get; set; }
		public String Color { get; set; }
		public MCDimension Dimension { get; set; }
		public PlayerAbilities Abilities { get; set; }

		/// <summary>
		/// Dimension starts as Overworld and Abilities as a new instance with every flag false;
		/// position and YRot start at zero and Color at null.
		/// </summary>
		public Player(String name, String id)
		{
			Name = name;
			ID = id;
			Dimension = MCDimension.Overworld;
			Abilities = new PlayerAbilities();
		}
	}
	#endregion

	internal class DimensionToString
	{
		/// <summary>
		/// Any dimension without a case returns null, so callers must check the result before
		/// putting it into command text.
		/// </summary>
		public static String Convert(MCDimension dimension)
		{
			switch (dimension)
			{
				case MCDimension.Overworld:
					return "overworld";

				case MCDimension.Nether:
					return "nether";

				case MCDimension.End:
					return "end";

				default:
					return null;
			}
		}
	}

	internal class TimeTypeToString
	{
		/// <summary>
		/// Day, Daytime and Gametime map to their lowercase names, and any other value returns
		/// null.
		/// </summary>
		public static String Convert(MCTimeType type)
		{
			switch (type)
			{
				case MCTimeType.Day:
					return "day";

				case MCTimeType.Daytime:
					return "daytime";

				case MCTimeType.Gametime:
					return "gametime";

				default:
					return null;
			}
		}
	}

	internal class WeatherTypeToString
	{
		/// <summary>
		/// Clear, Rain and Thunder map to their lowercase names, and any other value returns null.
		/// </summary>
		public static String Convert(MCWeatherType type)
		{
			switch (type)
			{
				case MCWeatherType.Clear:
					return "clear";

				case MCWeatherType.Rain:
					return "rain";

				case MCWeatherType.Thunder:
					return "thunder";

				default:
					return null;
			}
		}
	}

	internal class AbilityToString
	{
		public static string Convert(MCAbility ability)
		{
			switch (ability)
			{
				case MCAbility.MayFly:
					return "mayfly";

				case MCAbility.WorldBuilder:
					return "worldbuilder";

				// Muted maps to "mute", not "muted", so this keyword cannot be derived from the
				// enum name.
				case MCAbility.Muted:
					return "mute";

				default:
					return null;
			}
		}
	}

	internal class GameRuleToString
	{
		/// <summary>
		/// All and any other rule without a case return null; GetGameRuleRequest avoids calling
		/// this for All, but SetGameRuleRequest passes the null on unchanged.
		/// </summary>
		public static string Convert(MCGameRule rule)
		{
			switch (rule)
			{
				case MCGameRule.DrowningDamage:
					return "drowningdamage";

				case MCGameRule.Pvp:
					return "pvp";

				case MCGameRule.FallDamage:
					return "falldamage";

				case MCGameRule.FireDamage:
					return "firedamage";

				case MCGameRule.ImmutableWorld:
					return "immutableworld";

				case MCGameRule.ClearWeather:
					return "clearweather";

				case MCGameRule.AllowDestructiveObjects:
					return "allowdestructiveobjects";

				case MCGameRule.DoWeatherCycle:
					return "doweathercycle";

				case MCGameRule.AllowMobs:
					return "allowmobs";

				case MCGameRule.GlobalMute:
					return "globalmute";

				default:
					return null;
			}
		}
	}
}

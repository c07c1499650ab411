/*
 * Enumerations for game time, weather, travel, dimension, request priority and abilities, plus the
 * root view shown while waiting for a server connection.
 */
using System;

namespace CompanionApp
{
    public enum MCTimeType
    {
        Daytime,
        Gametime,
        Day
    }

    public enum MCWeatherType
    {
        Clear,
        Rain,
        Thunder
    }

    public enum MCTravelType
    {
        /// <summary>
        /// Unknown is set to -1, so Walk takes the value 0 and each later member counts up from
        /// there.
        /// </summary>
        Unknown = -1,
        Walk,
        SwimWater,
        Fall,
        Climb,
        SwimLava,
        Fly,
        Riding,
        Sneak,
        Sprint,
        Bounce
    }

    public enum MCDimension
    {
        Overworld,
        Nether,
        End
    }

    public enum MCRequestPriority
    {
        Low,
        Medium,
        High
    }

    public enum MCAbility
    {
        WorldBuilder,
        MayFly,
        Muted
    }

    public interface IWSServerWaitRootView : IRootView
    {
        void SetWaitCommandText(String text);
        void ShowConnectState(WSServerWaitRootController.ConnectState state, string message);
        /// <summary>
        /// Unlike the other registrations in this document, the exit handler returns a bool to the
        /// view.
        /// </summary>
        void RegisterOnExitButton(Func<bool> shouldExit);
    }

}

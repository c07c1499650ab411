/*
 * Defines the game rules a menu can toggle, and a menu view that shows each rule's state and
 * reports user changes through a registered callback.
 */
using System;
using System.Linq.Expressions;

namespace CompanionApp
{
    public enum MCGameRule
    {
        PlayerDamage,
        FallDamage,
        Pvp,
        DrowningDamage,
        FireDamage,
        GlobalPause,
        ClearWeather,
        AllowDestructiveObjects,
        DoWeatherCycle,
        AllowMobs,
        ImmutableWorld,
        GlobalMute,
        All
    }

    public interface IHamburgerMenuView : IView
    {
        void Show(bool isVisible);
        void SetRuleState(MCGameRule rule, bool value);
        void RegisterOnRuleChange(Action<MCGameRule, bool> callback);
    }
}

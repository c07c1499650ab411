/*
 * A button view whose registered callback receives a boolean on each press.
 */
using System;

namespace CompanionApp
{
    public interface IHamburgerButtonView : IView
    {
        void RegisterOnButtonPress(Action<bool> onButtonPress);
    }
}

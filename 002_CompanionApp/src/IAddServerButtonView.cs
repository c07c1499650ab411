/*
 * A button view that invokes a registered action when clicked.
 */
using System;

namespace CompanionApp
{
    public interface IAddServerButtonView : IView
    {
        void RegisterOnClick(Action callback);
    }
}

/*
 * Root dashboard controller that applies fonts, colours and localized text to its labels. It hands
 * out its child controllers through the IDashboardRootView getters, each found by GetSubController
 * by interface type. It also shows a modal disconnect alert and runs the registered callbacks once
 * the alert is dismissed. Exit-button clicks go to the single registered exit callback.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using CompanionApp;
using CompanionApp.Properties;

namespace OSX
{
    [Register("DashboardView")]
    public class DashboardView : NSViewController, IDashboardRootView
    {
        /// <summary>
        /// Both start as empty delegates so they can be invoked before anything is registered.
        /// </summary>
        Action diconnectConfirmedCallback = delegate { };
        Action exitClickedCallback = delegate { };

        #region Constructor
        public DashboardView (IntPtr handle) : base (handle) {}
        #endregion

        public override void ViewDidLoad()
        {
            worldNameLabel.Font = NSFont.FromFontName("Mojangles", 22);
            // One colour is shared by all four labels through a chained assignment.
            chatBoxLabel.TextColor = rosterLabel.TextColor = applicationLabel.TextColor = worldNameLabel.TextColor = PlatformUtil.GetMojanglesColor();
            // The lambda reads exitClickedCallback at click time, so a callback registered later
            // still takes effect.
            exitButton.RegisterClickCallback((sender, e) => exitClickedCallback());

            chatBoxLabel.StringValue = Loc.chat_name;
            rosterLabel.StringValue = Loc.roster_name;
            base.ViewDidLoad();
        }

        #region IRootView

        IChatBoxView IDashboardRootView.GetChatBoxView()
        {
            // Returns null if no child controller implements the interface; the other getters
            // behave the same way.
            return this.GetSubController<IChatBoxView>();
        }

        IChatMessageSenderView IDashboardRootView.GetChatMessageSenderView()
        {
            return this.GetSubController<IChatMessageSenderView>();
        }

        IMapCoordinatesView IDashboardRootView.GetMapCoordinatesView()
        {
            return this.GetSubController<IMapCoordinatesView>();
        }

        IMapView IDashboardRootView.GetMapView()
        {
            return this.GetSubController<IMapView>();
        }

        IPlayerRosterView IDashboardRootView.GetRosterView()
        {
            return this.GetSubController<IPlayerRosterView>();
        }

        IClockView IDashboardRootView.GetClockView()
        {
            return this.GetSubController<IClockView>();
        }

        IHamburgerMenuView IDashboardRootView.GetHamburgerMenuView()
        {
            return this.GetSubController<IHamburgerMenuView>();
        }

        IHamburgerButtonView IDashboardRootView.GetHamburgerMenuButtonView()
        {
            return this.GetSubController<IHamburgerButtonView>();
        }

        void IDashboardRootView.ShowDisconnectError(string error)
        {
            NSAlert alert = new NSAlert();
            alert.MessageText = Loc.error_disconnnected;
            alert.InformativeText = error;
            alert.AlertStyle = NSAlertStyle.Informational;
            // RunModal blocks until the user dismisses the alert, so the callbacks run only
            // afterward.
            alert.RunModal();
            diconnectConfirmedCallback();
        }

        void IDashboardRootView.RegisterDisconnectErrorOk(Action callback)
        {
            // Callbacks accumulate: every one registered runs after each alert.
            diconnectConfirmedCallback += callback;
        }

        /// <summary>
        /// Returns the first child controller that implements T, in ChildViewControllers order, or
        /// default(T), which is null for an interface. Because the loop variable is typed IView,
        /// every child must implement IView or the loop's cast throws InvalidCastException.
        /// </summary>
        private T GetSubController<T>() where T: CompanionApp.IView
        {
            foreach (CompanionApp.IView subView in ChildViewControllers)
            {
                if (subView is T)
                {
                    return (T) subView;
                }
            }
            return default(T);
        }

        void IDashboardRootView.RegisterExitClick(Action callback)
        {
            // Unlike the disconnect callbacks, this replaces any earlier registration, so only the
            // latest exit callback runs.
            exitClickedCallback = callback;
        }

        public void SetWorldName(string newName)
        {
            // Shows the name wrapped in double quotes, so Survival becomes "Survival".
            worldNameLabel.StringValue = "\"" + newName + "\"";
        }

        #endregion

        [Outlet]
        MojanglesTextField applicationLabel { get; set; }

        [Outlet]
        MojanglesTextField chatBoxLabel { get; set; }

        [Outlet]
        ExitButton exitButton { get; set; }

        [Outlet]
        MojanglesTextField rosterLabel { get; set; }

        [Outlet]
        NSTextField worldNameLabel { get; set; }

        void ReleaseDesignerOutlets()
        {
            // Disposes each outlet and clears its reference so none is reached after disposal.
            if (applicationLabel != null)
            {
                applicationLabel.Dispose();
                applicationLabel = null;
            }

            if (chatBoxLabel != null)
            {
                chatBoxLabel.Dispose();
                chatBoxLabel = null;
            }

            if (rosterLabel != null)
            {
                rosterLabel.Dispose();
                rosterLabel = null;
            }

            if (worldNameLabel != null)
            {
                worldNameLabel.Dispose();
                worldNameLabel = null;
            }

            if (exitButton != null)
            {
                exitButton.Dispose();
                exitButton = null;
            }
        }
    }
}

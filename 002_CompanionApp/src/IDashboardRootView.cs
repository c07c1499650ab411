/*
 * The dashboard root view exposes its child views (map, coordinates, roster, chat, clock, menu) so
 * that each one can be wired up separately.
 */
namespace CompanionApp
{
    public interface IDashboardRootView : IRootView
    {
        IMapView GetMapView();
        IMapCoordinatesView GetMapCoordinatesView();
        IPlayerRosterView GetRosterView();
        IChatBoxView GetChatBoxView();
        IChatMessageSenderView GetChatMessageSenderView();
        IClockView GetClockView();
        IHamburgerMenuView GetHamburgerMenuView();
        IHamburgerButtonView GetHamburgerMenuButtonView();

        void ShowDisconnectError(string error);

        /// <summary>
        /// Callback for dismissing the error shown by ShowDisconnectError.
        /// </summary>
        void RegisterDisconnectErrorOk(System.Action callback);

        void RegisterExitClick(System.Action callback);

        void SetWorldName(string newName);
    }
}

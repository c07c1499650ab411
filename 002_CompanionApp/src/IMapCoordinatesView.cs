/*
 * A view that displays a three-component position or clears it.
 */
namespace CompanionApp
{
    public interface IMapCoordinatesView : IView
    {
        void Set(float x, float y, float z);
        void Clear();
    }
}

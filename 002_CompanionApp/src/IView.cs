namespace CompanionApp
{
    /// <summary>
    /// Marker for every view a controller drives; each platform implements the specific view
    /// interfaces.
    /// </summary>
    public interface IView
    {
    }

    /// <summary>
    /// A whole screen, built by the platform's view factory and shown with SetView.
    /// </summary>
    public interface IRootView : IView
    {
    }

    /// <summary>
    /// Marker for the data a view controller keeps.
    /// </summary>
    public interface IModel
    {
    }
}

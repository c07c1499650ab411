/*
 * Shows the map coordinates as "x, y, z" in one label, or a placeholder after Clear.
 */
using System;
using AppKit;
using Foundation;
using CompanionApp;

namespace OSX
{
    [Register("MapCoordinatesView")]
    public class MapCoordinatesView : NSViewController, IMapCoordinatesView
    {
        #region Constructors
        public MapCoordinatesView (IntPtr handle) : base (handle) {}
        public override void ViewDidLoad()
        {
            (this as IMapCoordinatesView).Clear();
            Label.TextColor = PlatformUtil.GetMojanglesColor();
        }
        #endregion

        #region ICoordinatesView

        void IMapCoordinatesView.Clear()
        {
            Label.StringValue = "X, Y, Z";
        }

        void IMapCoordinatesView.Set(float x, float y, float z)
        {
            // Formats with default float formatting in the current culture, so the decimal
            // separator follows the locale.
            Label.StringValue = string.Format("{0}, {1}, {2}",x,y,z);
        }

        #endregion

        [Outlet]
        NSTextField Label { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (Label != null)
            {
                Label.Dispose();
                Label = null;
            }
        }
    }
}

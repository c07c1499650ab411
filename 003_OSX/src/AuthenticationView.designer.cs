namespace OSX
{
    using Foundation;

    partial class AuthenticationView
    {
        [Outlet]
        MojanglesTextField ApplicationName { get; set; }

        [Outlet]
        InteractableButton LoginButton { get; set; }

        [Outlet]
        MojanglesTextField LoginButtonText { get; set; }

        [Outlet]
        AppKit.NSTextField StatusLabel { get; set; }

        [Outlet]
        AppKit.NSTextField Tag { get; set; }

        [Action("LoginWithDifferentAccountClicked:")]
        partial void LoginWithDifferentAccountClicked(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (ApplicationName != null)
            {
                ApplicationName.Dispose();
                ApplicationName = null;
            }

            if (LoginButton != null)
            {
                LoginButton.Dispose();
                LoginButton = null;
            }

            if (LoginButtonText != null)
            {
                LoginButtonText.Dispose();
                LoginButtonText = null;
            }

            if (StatusLabel != null)
            {
                StatusLabel.Dispose();
                StatusLabel = null;
            }

            if (Tag != null)
            {
                Tag.Dispose();
                Tag = null;
            }
        }
    }
}

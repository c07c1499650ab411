/*
 * Controls the authentication screen: on load it colours and styles its labels, and it scales
 * their shared font as the view is resized. Login button clicks go to a callback that the shared
 * code registers. ShowStatus hides the login button while a login step is running and shows the
 * status message.
 */
namespace OSX
{
    using System;
    using CompanionApp;
    using AppKit;
    using CoreGraphics;
    using Foundation;

    [Register("AuthenticationView")]
    public partial class AuthenticationView : NSViewController, IAuthenticationRootView, IResizableView
    {
        /// <summary>
        /// Starts as a no-op, so a click that comes before RegisterLoginButton does nothing.
        /// </summary>
        private Action loginButtonClicked = () => { };

        private CGRect mOriginalViewFrame;

        public AuthenticationView(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Perform any additional setup after loading the view

            this.ApplicationName.TextColor = this.LoginButtonText.TextColor =
                PlatformUtil.GetMojanglesColor();

            this.LoginButton.SetImages("button", "buttonHover", "buttonPress");
            this.LoginButtonText.Selectable = false;
            // Captured once at load; every later font size is scaled relative to this first frame,
            // so it must be set before UpdateFontSizes runs.
            this.mOriginalViewFrame = View.Frame;

            this.UpdateFontSizes(this.mOriginalViewFrame);
        }

        private void UpdateFontSizes(CGRect size)
        {
            //Scale vertically or horizontally?
            var aspectRatio = this.mOriginalViewFrame.Height / this.mOriginalViewFrame.Width;
            // Picks the smaller of the width and height ratios so the text fits both ways. An
            // 800x600 original resized to 1600x900 has ratio 0.5625, which is below 0.75, so the
            // height ratio 1.5 is used and the font becomes 48.
            var offset = (size.Height / size.Width > aspectRatio)
                  ? size.Width / this.mOriginalViewFrame.Width : size.Height / this.mOriginalViewFrame.Height;

            this.StatusLabel.Font = this.LoginButtonText.Font = this.ApplicationName.Font
                = NSFont.FromFontName("Mojangles", 32 * offset);
        }

        void IAuthenticationRootView.RegisterLoginButton(Action callback)
        {
            loginButtonClicked = callback;
        }

        void IAuthenticationRootView.ShowStatus(AuthenticationViewController.LoginStatus status, String message)
        {
            bool shouldShow = true;

            // While either login step runs, the button is disabled and hidden; any other status
            // shows and enables it again.
            if (status == AuthenticationViewController.LoginStatus.LoginAD || status == AuthenticationViewController.LoginStatus.LoginMuts)
                shouldShow = false;

            this.LoginButton.Enabled = shouldShow;
            this.LoginButton.Hidden = this.LoginButtonText.Hidden = !shouldShow;
            // The message is shown for every status, including the two that hide the button.
            this.StatusLabel.StringValue = message;
        }

        partial void LoginWithDifferentAccountClicked(NSObject sender)
        {
            loginButtonClicked();
        }

        void IResizableView.onDidResize(NSNotification notification, CGRect size)
        {
            this.UpdateFontSizes(size);
        }
    }
}

/*
 * Shows the in-game time as one frame of a clock sprite sheet. ViewDidLoad loads the sheet and
 * shows frame 0. Each time response stores the time, maps it to one of 64 frames, and redraws only
 * when that frame differs from the last one shown.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using CompanionApp;

namespace OSX
{
    [Register("ClockView")]
    public class ClockView : NSViewController, CompanionApp.IClockView
    {
        const int CLOCKIMAGE_WIDTH = 16;
        const int CLOCKIMAGE_HEIGHT = 16;
        private const int TILE_COUNT = 64;
        /// <summary>
        /// Length of one day in the response's time units; a full day sweeps all 64 frames.
        /// </summary>
        private const float TIME_IN_A_DAY = 24000.0f;

        private int mTime;
        private const int CLOCK_FRAME_OFFSET = 48;
        /// <summary>
        /// -1 matches no real frame, so the first response always redraws.
        /// </summary>
        private int mLastFrame = -1;

        private NSImage clockImage;

        public ClockView(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            clockImage = NSImage.ImageNamed("clock.png");
            SetClockFrame(0);
        }

        #region IClockView
        void IClockView.OnTimeResponse(TimeResponse response, TimeRequest request)
        {
            mTime = response.Time;
            int currentFrame = GetCurrentFrame();
            if (currentFrame != mLastFrame)
            {
                SetClockFrame(currentFrame);
                mLastFrame = currentFrame;
            }
        }
        #endregion

        void SetClockFrame(int frame)
        {
            // Frames are 16-pixel squares stacked vertically, so frame n starts n*16 pixels down
            // the sheet.
            int y = frame * CLOCKIMAGE_WIDTH;
            // Crops one frame and shows it at 32 by 32, twice its pixel size.
            var image = new NSImage(clockImage.CGImage.WithImageInRect(new CGRect(0, y, CLOCKIMAGE_WIDTH, CLOCKIMAGE_HEIGHT)), new CGSize(CLOCKIMAGE_WIDTH*2, CLOCKIMAGE_HEIGHT*2));

            ClockImageView.Image = image;
        }

        private int GetCurrentFrame()
        {
            // Worked: time 0 gives frame 48; 6000 gives 0.25*64+48=64, and 64%64=0; 18000 gives
            // 96%64=32; 30000 wraps like 6000 to 0.
            return (int) ((mTime / TIME_IN_A_DAY) * TILE_COUNT + CLOCK_FRAME_OFFSET) % TILE_COUNT;
        }

        [Outlet]
        NSImageView ClockImageView { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (ClockImageView != null)
            {
                ClockImageView.Dispose();
                ClockImageView = null;
            }
        }
    }
}

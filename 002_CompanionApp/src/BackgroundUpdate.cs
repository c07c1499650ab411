using System;
using System.Threading;

namespace CompanionApp
{
    /// <summary>
    /// Periodic timer callback that never overlaps itself: a tick is skipped while the previous
    /// callback is still running.
    /// </summary>
    public class BackgroundUpdate
    {
        private Action mCallback;
        private Timer mTimer; // Useful to have in order to cancel
        private bool mInCallback;
        /// <summary>
        /// When true, the callback's owner must call UpdateComplete or no further callback will
        /// ever run.
        /// </summary>
        private bool mFinishAsync;

        public BackgroundUpdate(int frequencyMS, Action callback, bool finishAsync)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("Doesn't make sense to have a background update with no update callback");
            }
            mTimer = new Timer(OnTime, null, frequencyMS, frequencyMS);
            mCallback = callback;
            mFinishAsync = finishAsync;
        }

        public void UnInit()
        {
            // set timer to stop signaling
            mTimer.Change(Timeout.Infinite, Timeout.Infinite);
            mTimer = null;
            mCallback = null;
        }

        public void UpdateComplete()
        {
            mInCallback = false;
        }

        private void OnTime(object unused)
        {
            // The check and the set are made under one lock, so two timer threads cannot both pass.
            lock (this)
            {
                if (mTimer == null || mInCallback)
                {
                    return;
                }
                mInCallback = true;
            }
            // UnInit may clear the callback after the check.
            mCallback?.Invoke();

            // Account for other threads that call UpdateComplete for us
            if (!mFinishAsync)
            {
                UpdateComplete();
            }
        }
    }
}

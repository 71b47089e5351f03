// Stand-in for the Appodeal ad SDK (2.x Unity plugin shape): ads play at once, nothing is fetched.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AppodealAds.Unity.Common;

namespace AppodealAds.Unity.Api
{
    /// <summary>
    /// Static ad entry point. Records the app key and ad types given to initialize, treats those
    /// types as loaded, and "shows" an ad by recording it (and, for rewarded video, by calling the
    /// listener straight away). Nothing is downloaded or displayed.
    /// </summary>
    public static class Appodeal
    {
        public const int INTERSTITIAL = 1;
        public const int SKIPPABLE_VIDEO = 2;
        public const int BANNER = 4;

        /// <summary>
        /// A banner placed at the top: the BANNER bit plus a position bit. The position bit is not
        /// an ad type, so it is never required to be initialized.
        /// </summary>
        public const int BANNER_TOP = BANNER | BannerTopPosition;

        public const int REWARDED_VIDEO = 128;

        private const int BannerTopPosition = 16;

        private static readonly List<int> shown = new List<int>();
        private static IRewardedVideoAdListener rewardedVideoListener;

        /// <summary>The app key passed to the last initialize call, or null.</summary>
        public static string AppKey { get; private set; }

        /// <summary>The ad type bits passed to initialize so far (0 before initialize).</summary>
        public static int InitializedTypes { get; private set; }

        /// <summary>True after a banner was shown and until hide(BANNER) is called.</summary>
        public static bool BannerVisible { get; private set; }

        /// <summary>Every ad type shown, in order, as passed to show.</summary>
        public static IList<int> Shown
        {
            get { return new ReadOnlyCollection<int>(shown.ToArray()); }
        }

        public static void disableLocationPermissionCheck()
        {
        }

        public static void setTesting(bool testing)
        {
        }

        public static void confirm(int adTypes)
        {
        }

        public static void initialize(string appKey, int adTypes)
        {
            AppKey = appKey;
            InitializedTypes |= adTypes;
        }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener)
        {
            rewardedVideoListener = listener;
        }

        /// <summary>
        /// True only when every ad type bit of adTypes was initialized (banner position bits are
        /// ignored); false for 0.
        /// </summary>
        public static bool isLoaded(int adTypes)
        {
            int required = adTypes & ~BannerTopPosition;
            if (required == 0)
            {
                return false;
            }
            return (InitializedTypes & required) == required;
        }

        /// <summary>
        /// Shows the ad at once when it is loaded and returns true; returns false otherwise.
        /// </summary>
        public static bool show(int adTypes)
        {
            if (!isLoaded(adTypes))
            {
                return false;
            }

            shown.Add(adTypes);

            if ((adTypes & BANNER) != 0)
            {
                BannerVisible = true;
            }

            if ((adTypes & REWARDED_VIDEO) != 0 && rewardedVideoListener != null)
            {
                IRewardedVideoAdListener listener = rewardedVideoListener;
                listener.onRewardedVideoShown();
                listener.onRewardedVideoFinished(1, "reward");
                listener.onRewardedVideoClosed();
            }

            return true;
        }

        public static void hide(int adTypes)
        {
            if ((adTypes & BANNER) != 0)
            {
                BannerVisible = false;
            }
        }

        /// <summary>Clears all recorded state, for tests.</summary>
        public static void Reset()
        {
            AppKey = null;
            InitializedTypes = 0;
            BannerVisible = false;
            shown.Clear();
            rewardedVideoListener = null;
        }
    }
}

namespace AppodealAds.Unity.Common
{
    /// <summary>Receives rewarded video events from Appodeal.show.</summary>
    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded();
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(int amount, string name);
        void onRewardedVideoClosed();
    }
}

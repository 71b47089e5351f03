/*
 * Wraps the Appodeal ad SDK. BeginInit requests interstitial, banner, rewarded and skippable video
 * in a single initialize call and registers this object for rewarded-video callbacks. Each Show
 * method displays an ad only if the SDK reports it as loaded. Skippable and rewarded ads also
 * clear the player's IsPlayAdNeeded flag. A finished rewarded video raises
 * rewardedVideoFinishEvent. The video callbacks mute all game audio through AudioListener.volume
 * while an ad plays and restore it afterwards.
 */
using UnityEngine;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using UnityEngine.Events;

namespace Assets
{
    public class AdManager : Singleton<AdManager>, IRewardedVideoAdListener, IManager
    {
        /// <summary>
        /// GameManager sorts managers by this value. Because Required is false, BeginInit is called
        /// only after all required managers report Initialized, and it is not waited on.
        /// </summary>
        public int Priority
        {
            get { return 3; }
        }
        public bool Initialized
        {
            get;
            private set;
        }
        public bool Required
        {
            get { return false; }
        }

        public string _androidAppKey;
        public string _iosAppKey;

        /// <summary>
        /// Listeners grant the reward. It fires from onRewardedVideoFinished, or directly from
        /// ShowRewarded when running in the Windows editor.
        /// </summary>
        public UnityEvent rewardedVideoFinishEvent;

        /// <summary>
        /// Do initialization stuff.
        /// </summary>
        public void BeginInit()
        {
            Appodeal.disableLocationPermissionCheck();
            Appodeal.setTesting(false);
            Appodeal.confirm(Appodeal.SKIPPABLE_VIDEO);

            string appKey = null;

            appKey = _androidAppKey;

            // The ad types are bit flags, so OR-ing them asks the SDK to prepare all four formats
            // at once.
            Appodeal.initialize(appKey, Appodeal.INTERSTITIAL | Appodeal.BANNER | Appodeal.REWARDED_VIDEO | Appodeal.SKIPPABLE_VIDEO);
            // Without this registration the onRewardedVideo methods below receive no events.
            Appodeal.setRewardedVideoCallbacks(this);
        }

        int timesTriedToShowInterstitial = 0;
        public void ShowBanner()
        {
            if (Appodeal.isLoaded(Appodeal.BANNER))
            {
                Appodeal.show(Appodeal.BANNER_TOP);
            }
        }

        public void HideBanner()
        {
            Appodeal.hide(Appodeal.BANNER);
        }

        public void ShowInterstitial()
        {
            if (Appodeal.isLoaded(Appodeal.INTERSTITIAL))
            {
                Appodeal.show(Appodeal.INTERSTITIAL);
            }
        }

        public void ShowSkippableVideo()
        {
            Player player = PlayerManager.Instance.Player;
            // A video is shown only when one is loaded and the player's flag requests it.
            // Resetting the flag right after means the next call shows nothing until the flag is
            // set again.
            if (Appodeal.isLoaded(Appodeal.SKIPPABLE_VIDEO) && player.IsPlayAdNeeded)
            {
                Appodeal.show(Appodeal.SKIPPABLE_VIDEO);
                player.PlayAdNeededReset();
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor && player.IsPlayAdNeeded)
            {
                Debug.Log("onShowSkippableVideo");
                player.PlayAdNeededReset();
            }
        }

        public void ShowInterstitialOrVideo()
        {
            // Both formats must be loaded. They are passed to show as one combined mask.
            if (Appodeal.isLoaded(Appodeal.SKIPPABLE_VIDEO) && Appodeal.isLoaded(Appodeal.INTERSTITIAL))
            {
                Appodeal.show(Appodeal.SKIPPABLE_VIDEO | Appodeal.INTERSTITIAL);
            }
        }

        public void ShowRewarded()
        {
            Player player = PlayerManager.Instance.Player;
            // Unlike ShowSkippableVideo, this ignores IsPlayAdNeeded. The reward is not given here
            // but later, through the finished callback.
            if (Appodeal.isLoaded(Appodeal.REWARDED_VIDEO))
            {
                Appodeal.show(Appodeal.REWARDED_VIDEO);
                player.PlayAdNeededReset();
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                player.PlayAdNeededReset();
                // Simulates a completed rewarded video in the editor by raising the reward event
                // immediately.
                rewardedVideoFinishEvent.Invoke();
            }
        }

        public void onRewardedVideoLoaded()
        {
        }

        public void onRewardedVideoFailedToLoad()
        {
        }

        public void onRewardedVideoShown()
        {
            // Setting the global listener volume to zero silences every AudioSource while the ad
            // is on screen.
            AudioListener.volume = 0;
            Debug.Log("onRewardedVideoShown");
        }

        public void onRewardedVideoClosed()
        {
            AudioListener.volume = 1;
        }

        /// <summary>
        /// Both the finished and closed callbacks set the volume back to 1, so audio comes back
        /// whichever of them arrives.
        /// </summary>
        public void onRewardedVideoFinished(int amount, string name)
        {
            rewardedVideoFinishEvent.Invoke();
            AudioListener.volume = 1;
        }

        public void onSkippableVideoClosed()
        {
            AudioListener.volume = 1;
        }

        public void onSkippableVideoShown()
        {
            AudioListener.volume = 0;
        }

        public void onSkippableVideoFinished()
        {
            AudioListener.volume = 1;
        }
    }
}

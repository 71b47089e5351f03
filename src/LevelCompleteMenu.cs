/*
 * Fills the end-of-level screen from the completion reason, the run statistics and the level's
 * targets, and runs the rewarded-video bonus. ShowRewardedVideo marks that the player asked for
 * the ad. The ad manager's finish event then calls OnRewardedVideoFinished, which sets a flag. The
 * next Update reads that flag, credits the extra money once and swaps the money labels. The
 * listener is registered in Awake and removed in OnDestroy, so the event only reaches a live menu.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;


namespace Assets
{
    public class LevelCompleteMenu : MonoBehaviour
    {
        public Text _reasonText;
        public Text _scoresText;
        public Text _moneyText;

        public Text _moneySumText;
        public Text _zombieKillsText;
        public Text _distanceText;
        public Text _kills;
        public Text _flips;
        public Text _skyKills;
        public Slider _progress;
        public Text _progressText;
        public Text _timeText;
        public GameObject _pauseButton;
        private readonly Regex _reasonSplitRegex = new Regex("(?=[A-Z])");
        public GameObject _menuObject;

        /// <summary>
        /// Base and ad-bonus money from the last Open. The bonus is credited in Update when the
        /// flag below is set.
        /// </summary>
        private float _moneyEarned;
        private float _moneyEarnedAd;
        private bool _rewardedVideoAddMoney;

        public GameObject _rewardedVideoButton;
        public Text _rewardedVideoButtonMoneyText;

        /// <summary>
        /// Set only by ShowRewardedVideo, so a finish event from an ad this menu did not start
        /// gives no bonus.
        /// </summary>
        private bool _rewardedVideoClicked;

        /// <summary>
        /// Applies the bonus at most once per finished video, because the flag is cleared right
        /// after AddMoneyForLevel. It hides the base amount and shows the total instead.
        /// </summary>
        void Update()
        {
            if (_rewardedVideoAddMoney)
            {
                _rewardedVideoButton.SetActive(false);
                _rewardedVideoButtonMoneyText.gameObject.SetActive(false);
                _moneyText.gameObject.SetActive(false);
                _moneySumText.gameObject.SetActive(true);
                Singleton<PlayerManager>.Instance.Player.AddMoneyForLevel(_moneyEarnedAd);
                _rewardedVideoAddMoney = false;
            }
        }

        public void Open(LevelManager.CompletionReason reason, LevelManager.LevelStatistics stats, Level level)
        {
            // The generic "result" text stays if none of the reasons below match. Each later match
            // overwrites the text.
            _reasonText.text = LocalizationManager.Instance.GetText("result");


            if (reason == LevelManager.CompletionReason.OutOfFuel)
            {
                _reasonText.text = LocalizationManager.Instance.GetText("out_of_fuel");
            }

            if (reason == LevelManager.CompletionReason.PassedFinishLine)
            {
                _reasonText.text = LocalizationManager.Instance.GetText("level_complete");
                // Splits seconds into hours, minutes and seconds. For example, 3725 s gives
                // minutes floor(62.08)=62, seconds 5, hours floor(62/60)=1, then minutes 62%60=2,
                // shown as "01 : 02 : 05". Runs of one second or less leave the time label
                // untouched.
                if (stats.Time > 1)
                {
                    var mTime = Mathf.Floor(stats.Time / 60);
                    var sTime = Mathf.Floor(stats.Time % 60);
                    var hTime = Mathf.Floor(mTime / 60);
                    mTime = mTime % 60;
                    _timeText.text = hTime.ToString("00") + " : " + mTime.ToString("00") + " : " + sTime.ToString("00");

                }
            }

            if (reason == LevelManager.CompletionReason.ActionAbsence)
            {
                _reasonText.text = LocalizationManager.Instance.GetText("too_slow");
            }

            if (reason == LevelManager.CompletionReason.Destroyed)
            {
                _reasonText.text = LocalizationManager.Instance.GetText("car_destroyed");
            }

            if (reason == LevelManager.CompletionReason.FlippedOver)
            {
                _reasonText.text = LocalizationManager.Instance.GetText("car_overturned");
            }

            _menuObject.SetActive(true);
            _pauseButton.SetActive(false);
            // These labels are appended to with +=, so the value follows whatever prefix text the
            // label already holds.
            _scoresText.text += stats.Score;
            _moneyEarned = stats.MoneyEarned;
            _moneyEarnedAd = stats.MoneyEarnedAd;
            // Both values are cut to int, not rounded. For example, 120.7 base and 60.2 bonus give
            // "120" and "180", since 180.9 becomes 180.
            _moneyText.text = ((int) stats.MoneyEarned).ToString();
            _moneySumText.text = ((int) (_moneyEarned + _moneyEarnedAd)).ToString();
            _zombieKillsText.text += stats.Roadkills;
            _distanceText.text += ((int) stats.Distance);

            // The share of the level's finish X reached, clamped to 0..1. For example, distance
            // 450 against a finish at 600 gives 0.75, so the text shows "75%" and the slider shows
            // 0.75.
            _progressText.text = Mathf.Floor((Mathf.Clamp01(stats.Distance/level._winXCoordinate)*100)).ToString(string.Empty) + "%";
            _progress.value = Mathf.Clamp01(stats.Distance / level._winXCoordinate);
           

            _kills.text = stats.Roadkills + "/" + level._zombieAmount;
            _flips.text = stats.Flips + "/" + level._flipsAmount;
            _skyKills.text = stats.ParatrooperKills + "/" + level._skyAmount;

            // Each Open shows the bonus button again and clears any pending bonus from an earlier
            // run.
            _rewardedVideoAddMoney = false;
            _rewardedVideoButton.SetActive(true);
            _rewardedVideoButtonMoneyText.text = "+" + (int) _moneyEarnedAd;
        }

        /// <summary>
        /// Counts this exit toward the player's "plays until ad" statistic before returning to the
        /// map.
        /// </summary>
        public void MenuClicked()
        {
            var player = Singleton<PlayerManager>.Instance.Player;
            player.Statistics.PlayTimesUntilAdShown++;
            Debug.Log("PlayTimesUntilAdShown++  MenuClicked()");
            
            Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Map);
        }

        /// <summary>
        /// Ignores finish events unless this menu started the video. It only sets a flag, and
        /// Update does the crediting.
        /// </summary>
        public void OnRewardedVideoFinished()
        {
            Debug.Log("OnRewardedVideoFinished");
            if (_rewardedVideoClicked)
            {
                _rewardedVideoAddMoney = true;
                _rewardedVideoClicked = false;
            }
        }

        void Awake()
        {
            Singleton<AdManager>.Instance.rewardedVideoFinishEvent.AddListener(OnRewardedVideoFinished);
        }

        private void OnDestroy()
        {
            Singleton<AdManager>.Instance.rewardedVideoFinishEvent.RemoveListener(OnRewardedVideoFinished);
        }

        public void ShowRewardedVideo()
        {
            _rewardedVideoClicked = true;
            Singleton<AdManager>.Instance.ShowRewarded();
        }
    }
}

/*
 * Grants 100 money for watching a rewarded ad and then hides its own game object.
 * ShowRewardedVideo marks a request and starts the ad, the AdManager finish event turns that mark
 * into a pending reward, and the next Update pays it and closes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets
{
    public class AddMoney : MonoBehaviour
    {
        private bool _addMoney;
        private bool _rewardedVideoClicked;

        private void Start()
        {
            
        }

        void Update()
        {
            if (_addMoney)
            {
                Singleton<PlayerManager>.Instance.Player.AddMoneyForLevel(100);
                _addMoney = false;
                Close();
            }
        }

        void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so the listener lasts as long as the
            // object does.
            Singleton<AdManager>.Instance.rewardedVideoFinishEvent.AddListener(OnRewardedVideoFinished);
        }

        void OnDestroy()
        {
            Singleton<AdManager>.Instance.rewardedVideoFinishEvent.RemoveListener(OnRewardedVideoFinished);
        }

        public void OnRewardedVideoFinished()
        {
            // The finish event is shared, so ads that this panel did not start are ignored.
            if (_rewardedVideoClicked)
            {
                _addMoney = true;
                _rewardedVideoClicked = false;
            }
        }

        public void ShowRewardedVideo()
        {
            _rewardedVideoClicked = true;
            Singleton<AdManager>.Instance.ShowRewarded();
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}

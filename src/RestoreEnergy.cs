/*
 * Popup that grants 3 energy for watching a rewarded ad. ShowRewardedVideo sets a flag and shows
 * the ad, and the ad manager's finish event counts only while that flag is set, so ads started
 * elsewhere grant nothing. Update then adds the energy and closes the popup. Awake and OnDestroy
 * add and remove the event listener as a pair.
 */
using System;
using UnityEngine;

namespace Assets
{
    public class RestoreEnergy : MonoBehaviour
    {
        Boolean _restoreEnergy = false;
        Boolean _rewardedVideoClicked;
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (_restoreEnergy)
            {
                Singleton<PlayerManager>.Instance.Player.Currency.Energy += 3;
                _restoreEnergy = false;
                Close();
            }
        }

        void Awake()
        {
            Singleton<AdManager>.Instance.rewardedVideoFinishEvent.AddListener(OnRewardedVideoFinished);
        }

        void OnDestroy()
        {
            Singleton<AdManager>.Instance.rewardedVideoFinishEvent.RemoveListener(OnRewardedVideoFinished);
        }

        public void OnRewardedVideoFinished()
        {
            if (_rewardedVideoClicked)
            {
                // Only requests the reward; Update applies it on its next frame.
                _restoreEnergy = true;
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

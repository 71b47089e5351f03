using System;
using UnityEngine;

namespace Assets
{
    public class RestoreEnergy : MonoBehaviour
    {
        Boolean _resyoreEnergy = false;
        Boolean _rewardedVideoClicked;
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (_resyoreEnergy)
            {
                Singleton<PlayerManager>.Instance.Player.Currency.Energy += 3;
                _resyoreEnergy = false;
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
                _resyoreEnergy = true;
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

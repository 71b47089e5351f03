/*
 * Drives a progress bar from content loading. The target's right anchor is moved to the loading
 * fraction, and it is held at 1 once loading is done or there is no content manager.
 */
using UnityEngine;

namespace Assets
{
    public sealed class ProgressReporter : MonoBehaviour
    {
        public RectTransform _target;

        void Update()
        {
            var progress = Singleton<ContentManager>.Instance && !Singleton<ContentManager>.Instance.Initialized ? Singleton<ContentManager>.Instance.Progress : 1f;
            _target.anchorMax = new Vector2(progress, _target.anchorMax.y);
        }
    }
}

/*
 * Plays a recorded replay onto a CarView's body one stored state per physics step, then destroys
 * its GameObject once the states run out. InitWith must be called before the first physics step.
 */
using UnityEngine;

namespace Assets
{
    public sealed class PhantomControl : MonoBehaviour
    {
        private LevelManager _lm;
        private ReplayGrabber.ReplayData _replayData;
        private long _frame;
        private CarView _carView;

        public CarView CarView { get { return _carView; } }

        public void InitWith(CarView view, ReplayGrabber.ReplayData data)
        {
            _carView = view;
            _replayData = data;
        }

        void Start()
        {
            _lm = Singleton<ScreenManager>.Instance as LevelManager;
        }

        private void FixedUpdate()
        {
            // While the level is paused the frame counter holds still, and missing data leaves the
            // phantom idle.
            if (_lm.Paused || _replayData._data == null) return;
            if (_replayData._data.LongLength <= _frame)
            {
                Destroy(gameObject);
                return;
            }
            _replayData._data[_frame].ApplyTo(_carView.Body);
            _frame++;
        }
    }
}

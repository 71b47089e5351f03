/*
 * Runs the level map, a horizontal carousel with one page per non-tutorial level. Start waits one
 * frame, builds a button per level and arms the first selection. Update then keeps the scroll
 * snapped to whole pages. While dragging, it only tracks scroll speed. When not dragging, it
 * either animates toward _nextSelectedId or, once settled, decides from offset and speed whether
 * to move to a neighbour. Drag callbacks switch between these modes, and PlayClicked starts the
 * selected level.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets
{
    public sealed class MapMenu : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        public Transform _carsView;
        public Transform _levelsView;
        public MapMenuButton _carPrefab;
        public MapMenuButton _levelPrefab;

        private Car _activeCar;
        private Level _activeLevel;

        public PlayLevelMenu _playLevelMenu;
        public AudioClip _musicClip;

        public ScrollRect _scrollRect;
        /// <summary>
        /// Number of carousel pages, that is levels minus tutorials. It stays 0 until Start has
        /// counted them, so Update does nothing before that.
        /// </summary>
        private int _itemsCount;

        /// <summary>
        /// Seconds to scroll across one page while animating.
        /// </summary>
        private float _mapChangeTime = 0.3f;
        private float _scrollSpeed;
        private float _oldNormPos;

        private bool _isDragged;
        /// <summary>
        /// _currentSelectedId is the page treated as selected. _nextSelectedId is the animation
        /// target. _changingItem is true while an animation is armed, and _itemChanged becomes true
        /// once the target has been reached.
        /// </summary>
        private int _currentSelectedId;

        private bool _changingItem;
        private bool _itemChanged;
        private int _nextSelectedId;

        public Button _playButton;

        public List<int> _lvlIds = new List<int>();

        /// <summary>
        /// One-shot flags for the first Update after Start: jump to the last played map and, if a
        /// new level was just unlocked, move one page further.
        /// </summary>
        private bool _showLastMap;
        private bool _showNextMap;
        public GameObject _buttonLeft;
        public GameObject _buttonRight;

        IEnumerator Start()
        {
            // Waits one frame before building the map so other start-up work runs first.
            yield return null;
            Singleton<AudioManager>.Instance.ChangeMainMusic(_musicClip, false);

            bool allStars = true;

            _itemsCount = Singleton<ContentManager>.Instance.Levels.Count();

            foreach (var level in Singleton<ContentManager>.Instance.Levels)
            {
                // Tutorial levels get no page and are taken out of the page count.
                if (level._isTutorial)
                {
                    _itemsCount--;
                    continue;
                }
                var view = Instantiate(_levelPrefab, _levelsView, false);
                view.name = "LevelView_" + level._name;
                view.Init(level);
                _lvlIds.Add(level._id);
                if (level.GetStars() < 3)
                {
                    allStars = false;
                }
            }

            // Awarded only when every non-tutorial level has at least 3 stars. With no such
            // levels, allStars stays true.
            if (allStars)
                Singleton<PlayerManager>.Instance.Player.Achievements.IncrementAchievement(Achievements.AchievementType.AllStars, 1);
            

            _showLastMap = true;

            var player = Singleton<PlayerManager>.Instance.Player;
            // The unlock flag is consumed here so the extra step forward happens only once.
            if (player.Statistics.ShowLastLevelUnlocked)
            {
                _showNextMap = true;
                player.Statistics.ShowLastLevelUnlocked = false;
            }
            else
            {
                _showNextMap = false;
            }
        }

        void Update()
        {
            // With zero or one page there is nothing to scroll, and the page-width divisions below
            // would divide by zero.
            if (_itemsCount <= 1)
            {
                return;
            }


            if (_showLastMap)
            {
                _currentSelectedId = Singleton<PlayerManager>.Instance.Player.Statistics.LastMap;
                // A negative LastMap means no map has been played yet. The view starts at page 0
                // and does not step forward.
                if (_currentSelectedId < 0)
                {
                    _currentSelectedId = 0;
                    _showNextMap = false;
                }
                // Jumps straight to the page, then arms an animation to it or to the next page.
                // SelectItem clamps the next page, so stepping past the last page stays on the
                // last page.
                _scrollRect.horizontalNormalizedPosition = ItemPosition(_currentSelectedId);

                _showLastMap = false;
                if (_showNextMap)
                {
                    SelectItem(_currentSelectedId + 1);
                    _showNextMap = false;
                }
                else
                {
                    SelectItem(_currentSelectedId);
                }
            }

            

            _buttonLeft.SetActive(_currentSelectedId > 0);
            _buttonRight.SetActive(_currentSelectedId < _itemsCount - 1);

            // Scroll speed in pages per second, averaged half-and-half with the previous frame's
            // value to smooth it. A positive value means the position is decreasing, that is
            // moving toward earlier pages.
            _scrollSpeed = (_scrollSpeed + (_oldNormPos - _scrollRect.horizontalNormalizedPosition) / ((_itemsCount - 1) * Time.deltaTime)) / 2;

            _oldNormPos = _scrollRect.horizontalNormalizedPosition;

            // While the finger is on the scroll view, the position belongs to the user. Only speed
            // is tracked.
            if (_isDragged)
            {
                return;
            }

            // Once the target has been reached, nothing moves until a drag or a new SelectItem
            // resets _itemChanged.
            if (_changingItem)
            {
                if (_itemChanged)
                {
                    return;
                }

                var nextItemPos = ItemPosition(_nextSelectedId);
                // Moves one page per _mapChangeTime toward the target. For example, with 5 pages
                // and 0.02 s frames, the step is 0.25 / 0.3 * 0.02 ≈ 0.0167.
                var delta = Mathf.Sign(nextItemPos - _scrollRect.horizontalNormalizedPosition) / (_itemsCount - 1) / _mapChangeTime * Time.deltaTime;

                // True when this step would reach or pass the target, in either direction. The
                // position then snaps exactly onto the page instead of overshooting.
                if (((_scrollRect.horizontalNormalizedPosition + delta - nextItemPos >= 0 &&
                      _scrollRect.horizontalNormalizedPosition - nextItemPos <= 0) ||
                     (_scrollRect.horizontalNormalizedPosition + delta - nextItemPos <= 0 &&
                      _scrollRect.horizontalNormalizedPosition - nextItemPos >= 0)))
                {
                    _scrollRect.horizontalNormalizedPosition = ItemPosition(_nextSelectedId);

                    _itemChanged = true;
                }
                else
                {
                    _scrollRect.horizontalNormalizedPosition += delta;
                }

                _currentSelectedId = ClosestItem();
                // The Play button is enabled only if the player's progress marks the level on the
                // current page as open. The page index is mapped to a level id through _lvlIds.
                _playButton.interactable = Singleton<PlayerManager>.Instance.Player.Levels[_lvlIds[_currentSelectedId]]._open;
                return;
            }


            // Settled after a drag on the same page. If the view was pulled more than 0.2 of a
            // page away, it moves that way. Otherwise a flick faster than 0.005 pages/s moves one
            // page in the flick's direction, and anything less snaps back.
            if (_currentSelectedId == ClosestItem())
            {
                if (Mathf.Abs(_scrollRect.horizontalNormalizedPosition - ClosestPosition()) > 0.2f / (_itemsCount - 1))
                {
                    if (_scrollRect.horizontalNormalizedPosition > ClosestPosition())
                    {
                        NextItem();
                    }
                    else
                    {
                        PrevItem();
                    }
                }
                else if (_scrollSpeed >= 0.005f)
                    PrevItem();
                else if (_scrollSpeed <= -0.005f)
                    NextItem();
                else
                    SelectItem(_currentSelectedId);
            }
            else
            {
                // The drag ended nearer another page, so that page is animated to.
                SelectItem(ClosestItem());
            }
        }

        /// <summary>
        /// Returns the page position nearest the current scroll position. The search starts at page
        /// 0's position (0), and the strict &lt; keeps the earlier page on a tie.
        /// </summary>
        private float ClosestPosition()
        {
            var min = 0f;
            for (var i = 0; i < _itemsCount; i++)
            {
                if (Mathf.Abs(ItemPosition(i) - _scrollRect.horizontalNormalizedPosition) <
                     Mathf.Abs(min - _scrollRect.horizontalNormalizedPosition))
                {
                    min = ItemPosition(i);
                }
            }
            return min;
        }

        /// <summary>
        /// Same search as ClosestPosition, but returns the page index.
        /// </summary>
        private int ClosestItem()
        {
            var min = 0f;
            var id = 0;
            for (var i = 0; i < _itemsCount; i++)
            {
                if (Mathf.Abs(ItemPosition(i) - _scrollRect.horizontalNormalizedPosition) <
                     Mathf.Abs(min - _scrollRect.horizontalNormalizedPosition))
                {
                    min = ItemPosition(i);
                    id = i;
                }
            }
            return id;
        }

        /// <summary>
        /// Maps a page index to a normalized scroll position. For example, with 5 pages, page 2 is
        /// 2/4 = 0.5.
        /// </summary>
        private float ItemPosition(int id)
        {
            if (_itemsCount <= 1)
            {
                return 0;
            }
            return (float)id / (_itemsCount - 1);
        }

        public void SelectLevel(Level level)
        {
            _playLevelMenu.Open(level);
        }

        /// <summary>
        /// Clamps id into 0..pages-1 and arms the animation. Update does the actual scrolling.
        /// </summary>
        private void SelectItem(int id)
        {
            if (id >= _itemsCount)
            {
                id = _itemsCount - 1;
            }
            if (id < 0)
            {
                id = 0;
            }

            _nextSelectedId = id;
            _changingItem = true;
            _itemChanged = false;
        }

        public void NextItem()
        {
            SelectItem(_currentSelectedId + 1);
        }

        public void PrevItem()
        {
            SelectItem(_currentSelectedId - 1);
        }

        public void PlayClicked()
        {
            // Reads the content level list one position past the selected page index. The chosen
            // page is saved as LastMap for the next visit.
            _activeLevel = Singleton<ContentManager>.Instance.Levels[_currentSelectedId + 1];
            Singleton<PlayerManager>.Instance.Player.Statistics.LastMap = _currentSelectedId;

            // Tutorials go straight into the level with the content car whose index is the level's
            // car id. Other levels go through the garage.
            if (_activeLevel._isTutorial)
            {
                var car = Singleton<ContentManager>.Instance.Cars[_activeLevel._carID];
                Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Level, new LevelManager.InvocationParameters(car, _activeLevel, false));
            }
            else
            {
                Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Garage,
                    new GarageManager.InvocationParameters(_activeLevel._carID, _activeLevel,
                        false));
            }
        }

        public void MenuClicked()
        {
            Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Menu);
        }

        /// <summary>
        /// Starting a drag cancels any running page animation so it does not fight the finger.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            Debug.Log("OnBeginDrag");
            _isDragged = true;
            _changingItem = false;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Debug.Log("OnEndDrag");
            _isDragged = false;
        }
    }
}

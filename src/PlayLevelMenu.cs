/*
 * Shows the start panel for one level and launches it. Tutorials go straight into the level with
 * the content car named by the level. Other levels go to the garage with the player's best
 * purchased car, optionally as a race against the saved replay.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Assets
{
    public class PlayLevelMenu : MonoBehaviour
    {
        public Text _levelName;
        public Button _phantomRace;
        
        private Level _activeLevel;

        public void Open(Level level)
        {
            _activeLevel = level;
            _levelName.text = level.name;

            gameObject.SetActive(true);

            // The phantom-race button appears only for non-tutorial levels where the player has a
            // saved replay.
            _phantomRace.gameObject.SetActive(!level._isTutorial && Singleton<PlayerManager>.Instance.Player.Levels[level._id].HasReplay);
        }

        public void CloseClicked()
        {
            gameObject.SetActive(false);
        }

        public void PlayClicked(bool phantom)
        {
            // Does nothing if no level has been opened yet, because _activeLevel is still null.
            if (_activeLevel)
            {
                if (_activeLevel._isTutorial)
                {
                    var car = Singleton<ContentManager>.Instance.Cars[_activeLevel._carID];
                    Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Level, new LevelManager.InvocationParameters(car, _activeLevel, false));
                }
                else
                {
                    var car = Singleton<PlayerManager>.Instance.Player.Cars.BestCarPurchased();
                    Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Garage, new GarageManager.InvocationParameters(car._id, _activeLevel, phantom));
                }
            }
        }
    }
}

/*
 * Runs the main menu screen. On start it sets the menu music, shows the main panel and displays
 * the player's best purchased car. The three Open methods switch between the main, achievements
 * and settings panels so that one of them is visible, and Play moves on to the map screen.
 */
using UnityEngine;
using UnityEngine.Assertions;


namespace Assets
{
    public class MainMenu : MonoBehaviour
    {
        public CarView _carView;

        public GameObject _mainMenu;
        public AchievementsWindow _achievements;

        public GameObject _settings;

        public AudioClip _musicClip;

        private void Start()
        {
            Singleton<AudioManager>.Instance.ChangeMainMusic(_musicClip, false);
            OpenMenu();

            var car = Singleton<PlayerManager>.Instance.Player.Cars.BestCarPurchased();
            _carView.InitWith(car, true);
        }

        public void OpenMenu()
        {
            _mainMenu.SetActive(true);
            _achievements.Close();
            _settings.SetActive(false);
        }

        public void OpenAchievements()
        {
            _mainMenu.SetActive(false);
            _achievements.Open();
            _settings.SetActive(false);
        }


        public void OpenSettings()
        {
            _mainMenu.SetActive(false);
            _achievements.Close();
            _settings.SetActive(true);
        }

        public void PlayClicked()
        {

            Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Map);
        }



    }
}

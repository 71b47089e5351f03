/*
 * Pauses and resumes the running level and leaves it. The current screen singleton is cast to
 * LevelManager to set its Paused flag, and the pause panel and pause button are swapped.
 */
using UnityEngine;

namespace Assets
{
    public class PauseMenu : MonoBehaviour
    {
        public GameObject _pauseButton;
        public GameObject _pauseMenu;
        public void PauseGame()
        {
            ((LevelManager)Singleton<ScreenManager>.Instance).Paused = true;
            _pauseMenu.SetActive(true);
            _pauseButton.SetActive(false);
        }
        public void UnPauseGame()
        {
            ((LevelManager)Singleton<ScreenManager>.Instance).Paused = false;
            _pauseMenu.SetActive(false);
            _pauseButton.SetActive(true);
        }
        public void MenuClicked()
        {
            // Time scale is global, so it is put back to normal speed before leaving the level.
            Time.timeScale = 1;
            ((LevelManager)Singleton<ScreenManager>.Instance).GoBack();
        }
    }
}

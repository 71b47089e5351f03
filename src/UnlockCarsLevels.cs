/*
 * Marks every car in the player's inventory available and bought and every level open, then loads
 * the map screen.
 */
using UnityEngine;

namespace Assets
{
    public class UnlockCarsLevels : MonoBehaviour
    {
        public void Unlock()
        {
            var player = Singleton<PlayerManager>.Instance.Player;
            foreach (var item in player.Cars)
	        {
                item._isAvailable = true;
                item._wasBought = true;
            }
            foreach (var item in player.Levels)
	        {
                item._open = true;
            }
            Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Map);
        }
    }
}

/*
 * Fills one level's card on the map. It shows the localised name and description, the level image,
 * the player's kills, flips and sky-kill counts against the level's targets, and the best time.
 * Stars are shown as active objects, and only the map and flag objects matching the level's ids
 * are shown. The description is visible only if the level is open for the player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets
{
    public class MapMenuButton : MonoBehaviour
    {
        public Text _LevelName;
        public Image _image;
        public Text _kills;
        public Text _flips;
        public Text _skyKills;
        public Text _time;
        public Text _description;
        public List<GameObject> _maps;
        public List<GameObject> _flags;
        public List<GameObject> _stars;
        public void Init(Level level)
        {
            // Levels with a name use the localisation key "lvl_name_" plus the id. Unnamed levels
            // show "level" and the raw id.
            if (!string.IsNullOrEmpty(level._name))
                _LevelName.text = LocalizationManager.Instance.GetText("lvl_name_"+level._id);
            else
            {
                _LevelName.text = "level " + level._id;
            }

            _image.overrideSprite = Resources.Load <Sprite>(level._spriteName);

            if (!string.IsNullOrEmpty(level._description))
                _description.text = LocalizationManager.Instance.GetText("lvl_description_" + level._id);
            else
            {
                _description.text = string.Empty;
            }


            var levelProgress =
                Singleton<PlayerManager>.Instance.Player.Levels[level._id];
            _kills.text = levelProgress._kills + "/" + level._zombieAmount;
            _flips.text = levelProgress._flips + "/" + level._flipsAmount;
            _skyKills.text = levelProgress._sky + "/" + level._skyAmount;
            _description.gameObject.SetActive(levelProgress._open);

            // Adds to the 3-star achievement each time a card for a level with 3 or more stars is
            // set up.
            if (level.GetStars() >= 3)
            {
                Singleton<PlayerManager>.Instance.Player.Achievements.IncrementAchievement(Achievements.AchievementType.Star3, 1);
            }

            var stars = level.GetStars();
            // Shows the first "stars" star objects. For example, 2 stars with 3 objects shows the
            // first two.
            for (int i = 0; i < _stars.Count; i ++)
            {
                _stars[i].SetActive(stars > i);
            }

            // Hours, minutes and seconds from the saved best time. The seconds part is the plain
            // remainder after whole minutes.
            var mTime = Mathf.Floor(levelProgress._time / 60);
            var sTime = levelProgress._time % 60;
            var hTime = Mathf.Floor(mTime / 60);
            mTime = mTime % 60;
            _time.text = hTime.ToString("00") + " : " + mTime.ToString("00") + " : " + sTime.ToString("00");
            
            for (int i = 0; i < _maps.Count; i ++)
            {
                // Exactly one map object is active when _mapId is a valid index. An id outside the
                // list leaves them all hidden, and the flags below work the same way.
                _maps[i].SetActive(i == level._mapId);
            }
            for (int i = 0; i < _flags.Count; i ++)
            {
                _flags[i].SetActive(i == level._flagId);
            }
        }
    }
}

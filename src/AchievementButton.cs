/*
 * Fills one achievement row from an achievement record. The name and description are looked up by
 * keys built from the type's hash code. Progress shows as the current value, clamped, over the
 * maximum. The icon sprite is loaded from Resources according to whether the achievement is
 * unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets
{
    public class AchievementButton : MonoBehaviour
    {
        public Text _achievementName;
        public Text _description;
        public Text _progress;
        public Image _image;

        public void Init(Achievements.Achievement achievement)
        {
            _achievementName.text = LocalizationManager.Instance.GetText("ach_name_" + achievement._type.GetHashCode());
            _description.text = LocalizationManager.Instance.GetText("ach_desc_" + achievement._type.GetHashCode());
            Debug.Log(achievement._type.GetHashCode());
            // Clamping keeps the shown count within 0 to max, so a current value of 12 with a max
            // of 10 displays as "10/10".
            _progress.text = 
                Mathf.Clamp(achievement._currentProgress, 0, achievement._maxProgress).ToString() +
                "/" + 
                achievement._maxProgress.ToString();
            
            if (achievement.Unlocked)
            {
                _image.overrideSprite = Resources.Load<Sprite>(achievement._spriteNameActive);
            }
            else
            {
                _image.overrideSprite = Resources.Load<Sprite>(achievement._spriteNameNotActive);
            }
        }
    }
}

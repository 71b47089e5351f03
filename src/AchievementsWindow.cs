/*
 * Rebuilds the achievements list each time it opens. Rows from an earlier opening are destroyed,
 * then one button per player achievement is instantiated under the container and placed in a
 * vertical column. The summary text and slider are set from the count of unlocked entries.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Assets
{
    public class AchievementsWindow : MonoBehaviour
    {
        public GameObject _achievementButton;
        public RectTransform _container;
        public Text _progressText;
        public Slider _progressDisplay;

        public void Open()
        {
            // Children are gathered into a list first and destroyed afterwards, so the container
            // is emptied of the previous opening's rows.
            List<GameObject> children = new List<GameObject>();
            foreach (Transform child in _container)
            {
                children.Add(child.gameObject);
            }
            children.ForEach(child => Destroy(child));

            gameObject.SetActive(true);
            Player player = PlayerManager.Instance.Player;
            Achievements.Achievement[] achievements = player.Achievements.Achievements;
            int unlocked = 0;
            int i = 0;
            foreach (Achievements.Achievement achievement in achievements)
            {
                GameObject achievementButton = Instantiate(_achievementButton);
                achievementButton.transform.parent = _container.transform;
                achievementButton.transform.localScale = Vector3.one;

                AchievementButton button = achievementButton.GetComponent<AchievementButton>();
                // Row height is read from the prefab's RectTransform, not from the new instance,
                // so every row uses the same size.
                RectTransform r = _achievementButton.GetComponent<RectTransform>();
                // Row i is centred at rowHeight * (i + 0.5) below the top: with a height of 100
                // and i = 2 this gives 250, and the container is grown to 250 + 50 = 300.
                float height = r.rect.height * (Mathf.Floor(i) + 0.5f);
                _container.sizeDelta = new Vector2(0, height + r.rect.height / 2);

                RectTransform bRect = achievementButton.GetComponent<RectTransform>();
                bRect.anchoredPosition = new Vector2(0, -height);

                button.Init(achievement);

                i++;

                if (achievement.Unlocked)
                {
                    unlocked++;
                }
            }

            _progressText.text = unlocked.ToString() + "/" + i.ToString();
            // Fraction of unlocked achievements for the slider, e.g. 3 unlocked of 12 gives 0.25.
            _progressDisplay.value = (float)unlocked / i;
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}

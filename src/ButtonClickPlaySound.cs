/*
 * Hooks the sibling Button's click event in Start so each click plays the button-press sound
 * through the audio manager; without a Button it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets
{
    public class ButtonClickPlaySound : MonoBehaviour
    {
        private void Start()
        {
            Button button = gameObject.GetComponent<Button>();
            if (button)
            {
                button.onClick.AddListener(TaskOnClick);
            }
        }

        private void TaskOnClick()
        {
            AudioManager.Instance.PlayButtonPress();
        }
    }
}

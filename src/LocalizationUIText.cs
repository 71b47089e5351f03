/*
 * Fills this object's Text on start from a localisation key. The key "download_text" is handled
 * here directly by system language, with a Russian and an English string. Every other key is
 * looked up through LocalizationManager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets
{
    [RequireComponent(typeof(Text))]
    public class LocalizationUIText : MonoBehaviour
    {

        public string key;

        // Use this for initialization
        void Start()
        {
            var locale = Application.systemLanguage.ToString();
            // For this one key the text does not come from LocalizationManager. Languages other
            // than Russian and English keep the text already set in the scene.
            if (key == "download_text")
            {


                switch (locale)
                {
                    case "Russian":
                        GetComponent<Text>().text = "Игра загружает данные из интернета";
                        break;
                    case "English":
                        GetComponent<Text>().text = "The game downloads data from the Internet";
                        break;
                    default:
                        break;
                }
            }
            else
            {

                var textToLocalize = LocalizationManager.Instance.GetText(key);

                GetComponent<Text>().text = textToLocalize;
            }

        }

    }

}

/*
 * Loads the localised sprite for imageName from Resources and puts it on this object's Image when
 * the object starts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets
{
    [RequireComponent(typeof(string))]
    public class LocalizationImg : MonoBehaviour
    {

        public string imageName;

        // Use this for initialization
        void Start()
        {
            var imagePath = LocalizationManager.Instance.GetImagePath(imageName);
            GetComponent<Image>().sprite = Resources.Load<Sprite>(imagePath);
        }

    }

}

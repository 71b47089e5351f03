/*
 * Chooses the animator controller on this object by the device's system language. Russian and
 * English each get their own controller, and any other language keeps the controller already
 * assigned.
 */
using UnityEngine;

namespace Assets
{
    [RequireComponent(typeof(RuntimeAnimatorController))]
    public class LocalizationAnim : MonoBehaviour
    {

        public RuntimeAnimatorController russianAnimator;
        public RuntimeAnimatorController englishAnimator;

        void Start()
        {
            var locale = Application.systemLanguage.ToString();
            switch (locale)
            {
                case "Russian":
                    GetComponent<Animator>().runtimeAnimatorController = russianAnimator;
                    break;
                case "English":
                    GetComponent<Animator>().runtimeAnimatorController = englishAnimator;
                    break;
                default:
                    break;
            }
        }
    }
}

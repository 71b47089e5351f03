/*
 * Base for components with a single static Instance per type T. The constructor assigns Instance,
 * and a later construction logs a message and replaces the earlier one.
 */
using UnityEngine;

namespace Assets {
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
        public static T Instance { get; private set; }
        public Singleton()
        {
            if (Instance != null)
            {
                Debug.Log("Singleton " + typeof(T) + " already exists -- overwriting");
            }
            Instance = this as T;
        }
    }
}

/*
 * Holds the content hosts for the local, staging and production environments and builds download
 * URLs for the selected one. OnEnable publishes the asset as the static Instance. GetContentUrl
 * joins the host, the lowercased platform name and a content ID.
 */
using UnityEngine;

namespace Assets
{
    [CreateAssetMenu(menuName = "Preferences")]
    public class Preferences : ScriptableObject
    {
        public static Preferences Instance { get; private set; }

        public string _contentHostLocal;
        public string _contentHostStaging;
        public string _contentHostProduction;
        public Environment _environment;

        private string ContentHost
        {
            get
            {
                // Local builds a file URL from the current working directory, with backslashes
                // changed to forward slashes, plus the local path; every result is given a
                // trailing slash.
                string contentHost = string.Empty;
                switch (_environment)
                {
                    case Environment.Local:
                        string path = System.IO.Directory.GetCurrentDirectory();
                        path = path.Replace('\\', '/');
                        contentHost = "file://" + path + _contentHostLocal;
                        break;
                    case Environment.Staging:
                        contentHost = _contentHostStaging;
                        break;
                    case Environment.Production:
                        contentHost = _contentHostProduction;
                        break;
                }
                if (contentHost[contentHost.Length - 1] != '/')
                {
                    contentHost += '/';
                }
                return contentHost;
            }
        }

        public string GetContentUrl(string contentId)
        {
            // For example, on Android this yields host + "android/" + contentId.
            return ContentHost + Application.platform.ToString().ToLowerInvariant() + '/' + contentId;
        }

        void OnEnable()
        {
            // The most recently enabled Preferences asset becomes Instance.
            Instance = this;
            Debug.Log("Environment set to " + _environment);
        }

        public enum Environment
        {
            Local,
            Staging,
            Production
        }
    }
}

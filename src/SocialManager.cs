/*
 * Creates and initializes Leaderboards once the player has an ID, retrying on a coroutine until
 * one exists.
 */
using System.Collections;
using UnityEngine;

namespace Assets
{
	public sealed class SocialManager : Singleton<SocialManager>, IManager
	{
		private bool _initialized;
		private Leaderboards _leaderboards;
		public float _updateInterval = 10;

		public int Priority { get { return 2; } }
		public bool Initialized { get { return _initialized; } }
		public bool Required { get { return false; } }
        
        public Leaderboards Leaderboards { get { return _leaderboards; } }

		public void BeginInit()
		{
			if (!InitInternal())
			{
				Debug.Log("SocialManager init postponed");
				// Without a player ID, this retries every _updateInterval seconds (10 by default)
				// of real time, unaffected by Time.timeScale, until an ID is present.
				StartCoroutine(CheckId());
			}
		}

		private IEnumerator CheckId()
		{
		    while (true)
		    {
		        if (InitInternal())
		        {
		            yield break;
		        }
                yield return new WaitForSecondsRealtime(_updateInterval);
            }
		}

		private bool InitInternal()
		{
			var id = Singleton<PlayerManager>.Instance.Player.ID;
		    if (string.IsNullOrEmpty(id))
		    {
		        return false;
            }
		    // Leaderboards stays null and Initialized stays false until this point.
		    _leaderboards = new Leaderboards();
		    _leaderboards.Init();
		    _initialized = true;

		    return true;
		}
	}
}

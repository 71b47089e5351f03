// Stand-in for the VK leaderboard service: posted scores are kept in memory, nothing is sent.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VK
{
    /// <summary>Keeps, per leaderboard key, every value posted, in order.</summary>
    public static class VkLeaderboards
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, List<object>> posted = new Dictionary<string, List<object>>();

        public static void Post(string key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            lock (sync)
            {
                List<object> values;
                if (!posted.TryGetValue(key, out values))
                {
                    values = new List<object>();
                    posted.Add(key, values);
                }
                values.Add(value);
            }
        }

        /// <summary>A copy of the values posted under key, in order; empty for an unknown key.</summary>
        public static IList<object> Posted(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            lock (sync)
            {
                List<object> values;
                if (!posted.TryGetValue(key, out values))
                {
                    return new ReadOnlyCollection<object>(new object[0]);
                }
                return new ReadOnlyCollection<object>(values.ToArray());
            }
        }

        public static void Clear()
        {
            lock (sync)
            {
                posted.Clear();
            }
        }
    }
}

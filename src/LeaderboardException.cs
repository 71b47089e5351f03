/*
 * Exception type for leaderboard failures with the standard constructors; the protected one
 * rebuilds it from serialized data, which the Serializable attribute needs.
 */
using System;
using System.Runtime.Serialization;

namespace Assets
{

    [Serializable]
    public class LeaderboardException : Exception
    {
        public LeaderboardException() { }
        public LeaderboardException(String message) : base(message) { }
        public LeaderboardException(String message, Exception inner) : base(message, inner) { }
        protected LeaderboardException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

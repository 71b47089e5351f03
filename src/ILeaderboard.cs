namespace Assets
{
    /// <summary>
    /// One leaderboard; Post throws LeaderboardException when the value can't be posted.
    /// </summary>
    public interface ILeaderboard<T>
    {
        void Post(T value);
    }
}

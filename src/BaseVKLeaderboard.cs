using VK;

namespace Assets
{
    internal abstract partial class BaseVKLeaderboard<T>
    {
        /// <summary>
        /// Hands the value to the VK leaderboard service under the board's key.
        /// </summary>
        public void Post(T value)
        {
            VkLeaderboards.Post(Key, value);
        }
    }
}

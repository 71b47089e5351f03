/*
 * Routes score submissions to per-category leaderboard objects and reports success as a Boolean.
 * Init builds one survival board, one kill board and one campaign board per level from the content
 * manager, so it must run before any Submit call. Each submit method posts through ILeaderboard
 * and turns a LeaderboardException into false, while any other exception passes through to the
 * caller. The concrete boards differ only in the Key string each returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets
{
    internal abstract partial class BaseVKLeaderboard<T> : ILeaderboard<T> where T : IComparable<T>
    {
        public abstract String Key { get; }
    }

    public sealed class Leaderboards
    {
        private Dictionary<Int32, ILeaderboard<TimeSpan>> _campaignBoards;
        private ILeaderboard<Single> _survivalBoard;
        private ILeaderboard<Int64> _killboard;

        public Boolean SubmitCampaign(Int32 levelId, TimeSpan time)
        {
            try
            {
                // An unknown levelId makes the dictionary indexer throw KeyNotFoundException,
                // which this catch does not handle.
                _campaignBoards[levelId].Post(time);
                return true;
            }
            catch (LeaderboardException)
            {
                return false;
            }
        }

        public Boolean SubmitKills(Int64 kills)
        {
            try
            {
                _killboard.Post(kills);
                return true;
            }
            catch (LeaderboardException)
            {
                return false;
            }
        }

        public Boolean SubmitSurvival(Single distance)
        {
            try
            {
                _survivalBoard.Post(distance);
                return true;
            }
            catch (LeaderboardException)
            {
                return false;
            }
        }

        public void Init()
        {
            _survivalBoard = new VKSurvivalBoard();
            _killboard = new VKKillboard();
            // Keys are the levels' _id values; a duplicate _id makes ToDictionary throw
            // ArgumentException.
            _campaignBoards = Singleton<ContentManager>.Instance.Levels.ToDictionary(s => s._id, (s) => (ILeaderboard<TimeSpan>)new VKCampaignLeaderboard()
            {
                LevelId = s._id,
            });
        }

    }

    internal class VKCampaignLeaderboard : BaseVKLeaderboard<TimeSpan>
    {
        public Int32 LevelId { get; set; }
        /// <summary>
        /// For example, LevelId 3 gives the key "level3".
        /// </summary>
        public override String Key { get { return "level" + LevelId; } }
    }

    internal class VKKillboard : BaseVKLeaderboard<Int64>
    {
        public override String Key { get { return "kills"; } }
    }

    internal class VKSurvivalBoard : BaseVKLeaderboard<Single>
    {
        public override String Key { get { return "survival"; } }
    }
}

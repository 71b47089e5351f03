/*
 * Keeps per-level results keyed by level id: open state, stars, best kills, flips, sky kills and
 * time, plus an optional replay. Entries are saved through the given FileSerializer, while each
 * replay goes to its own file in the persistent data folder. SyncWithSchema reconciles the entries
 * with ContentManager's levels, and SetProgress updates them after each run and opens the next
 * level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Assets
{
    public sealed class LevelsProgress : IEnumerable<LevelsProgress.ProgressEntry>, ISchemaCollection
    {
        [Serializable]
        public class ProgressEntry
        {
            /// <summary>
            /// Kept out of the main save; WriteReplayTo and ReadReplayFrom move it through
            /// per-level files.
            /// </summary>
            [NonSerialized]
            public ReplayGrabber.ReplayData _replayData;
            public bool _open;
            public byte _stars;
            public int _kills;
            public int _flips;
            public int _sky;
            public float _time;

            public bool HasReplay { get { return _replayData != null; } }
        }

        public Dictionary<int, ProgressEntry> _progressData;

        public void SyncWithSchema()
        {
            var schema = Singleton<ContentManager>.Instance.Levels;

            // Levels with no saved entry get a closed, empty one, and entries for levels gone from
            // content are dropped. Both lists are built with ToArray before the dictionary is
            // changed.
            var notPresent = schema.Where(s => !_progressData.ContainsKey(s._id)).Select(s => s._id).ToArray();
            var excessive = _progressData.Keys.Where(s => !schema.Any(t => t._id == s)).ToArray();

            foreach (var entry in excessive)
            {
                _progressData.Remove(entry);
            }

            foreach (var id in notPresent)
            {
                _progressData[id] = new ProgressEntry();
            }
        }

        public ProgressEntry this[int id]
        {
            get
            {
                return _progressData[id];
            }
        }
        #region ISerializable Members

        public void WriteTo(FileSerializer ctx)
        {
            ctx.Write(_progressData);
            WriteReplayTo();
        }

        public void WriteReplayTo()
        {
            foreach (var replayKey in _progressData.Keys)
            {
                var previousFile = Application.persistentDataPath + "/ReplayLevel_" + replayKey;
                var fileName = Application.persistentDataPath + "/~ReplayLevel_" + replayKey;
                // Levels without a replay in memory keep whatever file they already have.
                if (_progressData[replayKey]._replayData != null)
                {
                    try
                    {
                        using (var fs = new FileSerializer(fileName, FileSerializer.Direction.Out))
                        {
                            fs.Write(_progressData[replayKey]._replayData);
                        }
                        File.Delete(previousFile);
                        File.Move(fileName, previousFile);
                    }
                    catch (IOException exception)
                    {
                        Debug.LogError("Error while writing saved file. " + exception);
                    }
                }
            }
        }

        public void ReadFrom(FileSerializer ctx)
        {
            _progressData = ctx.Read<Dictionary<int, ProgressEntry>>();
            // Replays are read after the dictionary because they attach to its entries by level
            // id.
            ReadReplayFrom();
        }

        public void ReadReplayFrom()
        {
            foreach (var replayKey in _progressData.Keys)
            {
                var fileName = Application.persistentDataPath + "/ReplayLevel_" + replayKey;
                // A missing file leaves the entry without a replay. An IOException is logged, and
                // the remaining levels still load.
                if (File.Exists(fileName))
                {
                    try
                    {
                        using (var fs = new FileSerializer(fileName, FileSerializer.Direction.In))
                        {
                            _progressData[replayKey]._replayData = fs.Read<ReplayGrabber.ReplayData>();
                        }
                    }
                    catch (IOException exception)
                    {
                        Debug.LogError("Error while loading saved file. " + exception);
                    }
                }
            }
        }

        public void LoadDefault()
        {
            var levels = Singleton<ContentManager>.Instance.Levels;
            _progressData = levels.ToDictionary(s => s._id, s => new ProgressEntry
                                                                 {
                                                                     _open = false,
                                                                     _stars = 0
                                                                 });

            // Opens only the lowest id. With no levels in content, Min throws
            // InvalidOperationException.
            _progressData[_progressData.Keys.Min()]._open = true;
        }
        #endregion

        public void SetProgress(Level level, LevelManager.LevelStatistics stats, ReplayGrabber.ReplayData replay, byte stars, bool win)
        {
            // Each stat keeps its best value across runs, win or lose: with 2 stars stored and 1
            // earned now, 2 is kept.
            _progressData[level._id]._stars = (byte)Mathf.Max(_progressData[level._id]._stars, stars);

            if (_progressData[level._id]._kills < stats.Roadkills)
            {
                _progressData[level._id]._kills = (int)stats.Roadkills;
            }

            if (_progressData[level._id]._flips < stats.Flips)
            {
                _progressData[level._id]._flips = (int)stats.Flips;
            }

            if (_progressData[level._id]._sky < stats.ParatrooperKills)
            {
                _progressData[level._id]._sky = (int)stats.ParatrooperKills;
            }

            // A loss stops here, so time, replay and unlocking change only on a win.
            if (!win)
            {
                return;
            }

            // A stored time below 1 counts as unset. The new time is truncated: with 0 stored, a
            // time of 42.7 stores 42, and a later 40.2 stores 40.
            if (_progressData[level._id]._time > stats.Time || _progressData[level._id]._time < 1)
            {
                _progressData[level._id]._time = (int)stats.Time;
            }

            // A null replay keeps the previous one.
            if (replay != null)
            {
                _progressData[level._id]._replayData = replay;
            }

            var nextLevel = level.NextLevel;
            if (nextLevel != null)
            {
                if (!_progressData[nextLevel._id]._open)
                {
                    _progressData[nextLevel._id]._open = true;
                }
            }
            else
            {
                // Only the level with the highest id has no next level, so each win there adds 1;
                // IncrementAchievement caps the total at its maximum.
                Singleton<PlayerManager>.Instance.Player.Achievements.IncrementAchievement(Achievements.AchievementType.FinishAllLevels, 1);
            }
        }

        #region IEnumerable<ProgressEntry> Members

        public IEnumerator<ProgressEntry> GetEnumerator()
        {
            return _progressData.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _progressData.Values.GetEnumerator();
        }
        #endregion
    }
}

/*
 * Describes one level as an editor-created asset: road shape points, widths, props, obstacles,
 * messages, the car it assigns and the targets for its three stars. GetStars scores the player's
 * saved progress against those targets. NextLevel and PreviousLevel find neighbours by id among
 * ContentManager's levels, whatever their order in the array.
 */
using System;
using UnityEngine;

namespace Assets
{
    [CreateAssetMenu(menuName = "Chernobyl/Level object")]
    public sealed class Level : ScriptableObject
    {
        [Serializable]
        public struct Message
        {
            public String _text;
            public float _x;
        }

        [Serializable]
        public struct Obstacle
        {
            public string _prefabKey;
            public Vector2 _location;
        }

        [Header("A unique id")]
        public int _id;

        public int _mapId;
        public int _flagId;
        public bool _isTutorial;
        public Message[] _messages;

        [Space]
        [Multiline]
        public string _name;
        public string _spriteName;
        [Multiline]
        public String _description;

        [Tooltip("Assigned car")]
        public int _carID;
        [Range(1, 12)]
        public float _roadWidth = 1;
        [Range(1, 12)]
        public float _bankWidth = 0.5f;
        [Range(0, 90)]
        public float _bankIncline = 45f;

        [Tooltip("Flips required for star")]
        public int _flipsAmount;
        public int _skyAmount;
        public int _zombieAmount;
        public Vector2[] _points;
        public float _winXCoordinate;
        public int _addXStartPoint;
        public float _addXCoordinate = 40;

        public string _roadMaterialKey;
        public string _skyboxKey;
        public bool _useDust = true;

        public LevelProp[] _props;

        public Obstacle[] _obstacles;

        public void FillWith(EdgeCollider2D c)
        {
            // Stores a copy of the collider's points, so later edits to the collider do not change
            // the level.
            _points = (c.points.Clone() as Vector2[]);
        }

        public int GetStars()
        {
            // Throws KeyNotFoundException if the player has no entry for this id.
            var progress = Singleton<PlayerManager>.Instance.Player.Levels[this._id];
            int count = 0;
            // A target of 0 is always met. With targets of 3 flips, 5 kills and 0 sky, and a best
            // of 4 flips and 2 kills, the result is 2.
            if (progress._flips >= _flipsAmount) count++;
            if (progress._kills >= _zombieAmount) count++;
            if (progress._sky >= _skyAmount) count++;
            return count;
        }

        public Level NextLevel
        {
            get
            {
                Level result = null;
                var levels = Singleton<ContentManager>.Instance.Levels;
                foreach (var l in levels)
                {
                    // Picks the smallest id above this one: among ids 1, 4 and 7, level 4 gets 7
                    // and level 7 gets null.
                    if (l._id > _id)
                    {
                        if (result == null || result._id > l._id)
                        {
                            result = l;
                        }
                    }
                }
                return result;
            }
        }

        public Level PreviousLevel
        {
            get
            {
                Level result = null;
                var levels = Singleton<ContentManager>.Instance.Levels;
                foreach (var l in levels)
                {
                    // The mirror of NextLevel picks the largest id below this one, so level 4 gets
                    // 1 and level 1 gets null.
                    if (l._id < _id)
                    {
                        if (result == null || result._id < l._id)
                        {
                            result = l;
                        }
                    }
                }
                return result;
            }
        }
    }
}

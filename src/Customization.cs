/*
 * Describes one car upgrade as an editor-created asset. A car's stored level indexes _levels, and
 * CarsInventory charges that level's _baseCost times the car's cost modifier.
 */
using System;
using UnityEngine;

namespace Assets
{
    [CreateAssetMenu(menuName = "Chernobyl/Customisation object")]
    public sealed class Customization : ScriptableObject
    {
        [Serializable]
        public struct Level
        {
            public float _baseCost;
            public float _modifier;
        }

        public enum ID
        {
            Fuel,
            Tyres,
            Weapon,
            Nitro,
            Plow
        }

        public ID _id;
        
        public String _name;
        public String _description;
        public Level[] _levels;
    }
}

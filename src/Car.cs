/*
 * Describes one car as an editor-created asset: physics traits, wheel anchors and suspension,
 * asset keys for chassis, wheels and sounds, price, and the customizations it offers.
 * JointSuspensionInfo holds suspension values that convert implicitly to Unity's
 * JointSuspension2D. UnlockLevel looks up, through ContentManager, the level that comes before the
 * level this car is assigned to.
 */
using System;
using UnityEngine;

namespace Assets
{
    [CreateAssetMenu(menuName = "Chernobyl/Car object")]
    public sealed class Car : ScriptableObject
    {
        [Serializable]
        public struct JointSuspensionInfo
        {
            public float _angle;
            public float _dampingRatio;
            public float _frequency;

            /// <summary>
            /// Lets a JointSuspensionInfo be used wherever a JointSuspension2D is expected, copying
            /// angle, damping ratio and frequency field by field.
            /// </summary>
            public static implicit operator JointSuspension2D(JointSuspensionInfo info)
            {
                return new JointSuspension2D
                {
                    angle = info._angle,
                    dampingRatio = info._dampingRatio,
                    frequency = info._frequency
                };
            }
        }

        [Serializable]
        public struct CustomizationData
        {
            public Customization.ID _customization;
            public int _level;
            public String _assetKey;
        }

        /// <summary>
        /// Matched against Level._carID, and used by CarsInventory as the key of this car's
        /// progress.
        /// </summary>
        [Header("A unique id")]
        public int _id;

        public String _name;
        public bool _hideInGarage;
        [Multiline]
        public String _description;
        [Header("Car traits")]
        public float _fuel = 15; // Max seconds on the road with default variables
        public float _mass = 1000.0f;
        public float _wheelMass = 50;
        [Range(0.0f, 1.0f)]
        public float _rearAxlePower;
        [Range(0.0f, 1.0f)]
        public float _frontAxlePower = 1.0f;
        public float _speed = 800.0f;
        public float _motorPower = 10000; // Limits the speed of the car.Car will not accelerate over this speed wothout any additional power.
        public float _traction = 5; // Acceleration
        public Vector2 _centerOfMass;
        public Vector2 _frontWheelAnchor;
        public Vector2 _rearWheelAnchor;
        public JointSuspensionInfo _suspensionFront = DefaultSuspension;
        public JointSuspensionInfo _suspensionRear = DefaultSuspension;
        public float _carCollisionSlowdown = 1; // Slowdowmn
        public float _carSize = 1.0f; // How big a car should be.
        /// <summary>
        /// Multiplies each customization level's _baseCost when CarsInventory prices an upgrade.
        /// </summary>
        public float _customizationCostModifier = 1.0f;

        [Space]
        public String _chassisAssetKey;
        public String _wheelAssetKey;
        public CustomizationData[] _customizations;
        /// <summary>
        /// Truncated to int when passed to the purchaser in CarsInventory.PurchaseCar.
        /// </summary>
        public float _carCost;
        public String _engineAudioName;
        public String _engineAudioStopName;
        public String _nitroAudioName;
        public float _heightInGarage;

        private static JointSuspensionInfo DefaultSuspension
        {
            // Can't use a static field becuase scriptable objects
            // are initialized AFTER this class
            // which causes the fields to be default initialized as 0
            get { return new JointSuspensionInfo {_angle = 90, _dampingRatio = 0.05f, _frequency = 5.0f}; }
        }

        public Level UnlockLevel
        {
            get
            {
                // The first level in ContentManager order whose _carID matches is used. With
                // levels 1, 2 and 3, where level 3 is assigned this car, the result is level 2.
                // The result is null when no level has this car or when the matching level has the
                // lowest id.
                foreach (var level in Singleton<ContentManager>.Instance.Levels)
                {
                    if (level._carID == _id)
                    {
                        return level.PreviousLevel;
                    }
                }
                return null;
            }
        }
    }
}

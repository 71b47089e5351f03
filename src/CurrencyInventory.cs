/*
 * Holds the player's money, energy and purchase flags, and saves them in a fixed order. Lock and
 * Unlock let one caller at a time reserve the money. Transaction changes money only for the lock
 * holder, or for any caller while unlocked, and only when the balance covers a withdrawal.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets
{
    public sealed class CurrencyInventory : ISerializable
    {
        private static readonly int STARTING_MONEY = 300;
        private static readonly int MAXIMUM_ENERGY = 7;

        private static readonly Dictionary<string, int> _currencyIAPs = new Dictionary<string, int>
        {
        };

        private static readonly Dictionary<string, float> _energyIAPs = new Dictionary<string, float>
        {
        };

        private int _money;
        public bool _currencyMultiplier;
        public bool _disableAds;
        public bool _unlimitedEnergy;

        private float _energy;
        [System.NonSerialized]
        private object _locker;

        public int Money { get { return _money; } }

        /// <summary>
        /// Capped at MAXIMUM_ENERGY (7) but not floored. ReadFrom writes the field directly and so
        /// skips the cap.
        /// </summary>
        public float Energy { get { return _energy; } set { _energy = Mathf.Min(MAXIMUM_ENERGY, value); } }

        public bool Locked { get { return _locker != null; } }

        public bool Transaction(object caller, int value)
        {
            // Negative values spend money. With 300 held, a value of -500 checks CanAfford(500)
            // and is refused, while -200 leaves 100. Any caller other than the holder is refused
            // while the lock is held.
            if (Locked && !ReferenceEquals(caller, _locker) || !CanAfford(-value))
            {
                return false;
            }
            _money += value;
            return true;
        }
        #region ISerializable Members

        public void ReadFrom(FileSerializer ctx)
        {
            // Must read in the same order in which WriteTo writes.
            _money = ctx.Read<int>();
            _energy = ctx.Read<float>();
            _currencyMultiplier = ctx.Read<bool>();
            _disableAds = ctx.Read<bool>();
            _unlimitedEnergy = ctx.Read<bool>();
        }

        public void WriteTo(FileSerializer ctx)
        {
            ctx.Write(_money);
            ctx.Write(_energy);
            ctx.Write(_currencyMultiplier);
            ctx.Write(_disableAds);
            ctx.Write(_unlimitedEnergy);
        }

        /// <summary>
        /// Only money and energy are reset; the three flags keep their current values.
        /// </summary>
        public void LoadDefault()
        {
            _money = STARTING_MONEY;
            Energy = MAXIMUM_ENERGY;
        }
        #endregion

        public bool CanAfford(float amount)
        {
            return _money >= amount;
        }

        public bool Lock(object locker)
        {
            // Fails even when the current holder asks again.
            if (Locked)
            {
                return false;
            }
            _locker = locker;
            return true;
        }

        public bool Unlock(object locker)
        {
            if (!ReferenceEquals(locker, _locker))
            {
                return false;
            }
            _locker = null;
            return true;
        }

        internal void ProcessIAP(IEnumerable<string> bundles)
        {
            foreach (var bundle in bundles)
            {
                if (_currencyIAPs.ContainsKey(bundle))
                {
                    // Passes a null caller, so the grant is refused while any object holds the
                    // lock.
                    Transaction(null, _currencyIAPs[bundle]);
                }
                if (_energyIAPs.ContainsKey(bundle))
                {
                    Energy += _energyIAPs[bundle];
                }
            }
        }
    }
}

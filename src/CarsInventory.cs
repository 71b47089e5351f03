/*
 * Keeps per-car purchase state keyed by car id: whether a car was bought, whether it is available,
 * its customization levels and a score coefficient. Entries are created from ContentManager's car
 * list by LoadDefault and are reconciled with that list by SyncWithSchema after ReadFrom.
 * Purchases go through the Purchaser callback, which receives a cost and reports whether it was
 * paid. BestCarPurchased picks a car to use from this state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Assets
{
    // A container with player's inventory
    public sealed class CarsInventory : IEnumerable<CarsInventory.CarProgress>, ISchemaCollection
    {
        [Serializable]
        public class CarProgress
        {
            /// <summary>
            /// Maps each customization to the index of its purchased level in
            /// Customization._levels; -1 means no level has been bought yet.
            /// </summary>
            public Dictionary<Customization.ID, int> _customizationLevels;
            public bool _wasBought;
            public bool _isAvailable;

            /// <summary>
            /// Starts at 1 and can only be lowered, through SetScoreCoefficient.
            /// </summary>
            public float _carScoreCoefficient;

            public CarProgress()
            {
                _customizationLevels = new Dictionary<Customization.ID, int>();
                _wasBought = false;
                _isAvailable = false;
                _carScoreCoefficient = 1;
            }

            public override string ToString()
            {
                var sb = new StringBuilder("Car progress: ");
                foreach (var kv in _customizationLevels)
                {
                    sb.Append("\n\t").Append(kv.Key).Append(" => ").Append(kv.Value);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// PurchaseCar and PurchaseCustomization call this without a null check, so it has to be
        /// assigned before either of them runs.
        /// </summary>
        [NonSerialized]
        public Func<int, bool> Purchaser;

        private Dictionary<int, CarProgress> _progressData = new Dictionary<int, CarProgress>();

        /// <summary>
        /// Adds new entries for new cars and drops entries for cars no longer in content. The
        /// removals are listed first because the dictionary cannot change while it is being
        /// enumerated.
        /// </summary>
        public void SyncWithSchema()
        {
            var schema = Singleton<ContentManager>.Instance.Cars;

            // Only ids are compared. With cars 1, 2 and 3 in content and saved entries 2 and 4,
            // cars 1 and 3 get new entries and entry 4 is removed.
            var notPresent = schema.Where(s => !_progressData.ContainsKey(s._id)).ToArray();
            var excessive = _progressData.Keys.Where(s => !schema.Any(t => t._id == s)).ToArray();

            foreach (var entry in excessive)
            {
                _progressData.Remove(entry);
            }

            foreach (var car in notPresent)
            {
                _progressData[car._id] = NewProgress(car);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a car with no entry, so SyncWithSchema or LoadDefault
        /// has to run first.
        /// </summary>
        public CarProgress this[Car car]
        {
            get
            {
                return _progressData[car._id];
            }
        }

        public CarProgress this[int id]
        {
            get
            {
                return _progressData[id];
            }
        }

        /// <summary>
        /// A car is locked until it is bought.
        /// </summary>
        public bool IsCarLocked(Car car)
        {
            return !this[car]._wasBought;
        }

        public bool IsCarAvailable(Car car)
        {
            return this[car]._isAvailable;
        }

        public Car BestCarPurchased()
        {
            var cars = Singleton<ContentManager>.Instance.Cars;
            // Scans ContentManager order from the end down to index 1. The first pass looks for a
            // car that is both bought and available, and the second for any available car; index 0
            // is only the fallback. With cars A, B and C, where B is bought and available and C is
            // only available, B is returned.
            for (int i = cars.Length - 1; i >= 1; --i)
            {
                if (!IsCarLocked(cars[i]) && IsCarAvailable(cars[i]))
                {
                    return cars[i];
                }
            }
            for (int i = cars.Length - 1; i >= 1; --i)
            {
                if (IsCarAvailable(cars[i]))
                {
                    return cars[i];
                }
            }
            return cars[0];
        }

        public bool PurchaseCustomization(Car car, Customization.ID id)
        {
            // Find what is the next level customization 
            var information = Singleton<ContentManager>.Instance.FindCustomization(id);
            if (information == null)
            {
                throw new InvalidOperationException("Customization " + id + " is not present in the manifest");
            }

            var carProgress = this[car];
            // Starts at -1 from NewProgress, so the first purchase buys level 0.
            var currentCustomizationLevel = carProgress._customizationLevels[id];
            var newCustomizationLevel = currentCustomizationLevel + 1;

            // With three levels, a car at level 2 would need level 3, which does not exist, so
            // nothing is charged.
            if (newCustomizationLevel >= information._levels.Length)
            {
                Debug.LogWarning("Car " + car._name + " has maxed out customization: " + id + " => " + currentCustomizationLevel);
                return false;
            }

            // The float cost is truncated: a base of 150 with modifier 1.25 gives 187.5, and 187
            // is charged.
            var cost = information._levels[newCustomizationLevel]._baseCost * (car._customizationCostModifier);
            if (Purchaser((int)cost))
            {
                // The level changes only when Purchaser reports that the payment succeeded.
                carProgress._customizationLevels[id]++;
                var sb = new StringBuilder("Purchased customization: ");
                sb.Append("\nID : ").Append(id);
                sb.Append("\nCar : ").Append(car._name);
                sb.Append("\nLevel : ").Append(newCustomizationLevel);
                Debug.Log(sb);
                return true;
            }
            return false;
        }

        public bool PurchaseCar(Car car)
        {
            var carProgress = this[car];
            if (carProgress._wasBought)
            {
                Debug.LogWarning("Car " + car._name + " was already bought");
                return false;
            }
            if (Purchaser((int)car._carCost))
            {
                carProgress._wasBought = true;
                var sb = new StringBuilder("Purchased car: ");
                sb.Append("\nCar : ").Append(car._name);
                Debug.Log(sb);
                return true;
            }
            return false;
        }

        public void SetScoreCoefficient(Car car, float coeff)
        {
            // Keeps the lowest value seen: starting from 1, a call with 0.8 stores 0.8, and a
            // later call with 0.9 leaves it at 0.8.
            this[car]._carScoreCoefficient = Mathf.Min(this[car]._carScoreCoefficient, coeff);
        }

        public void SetCarAvailability(int carID, bool value)
        {
            this[carID]._isAvailable = value;
        }

        #region ISerializable Members

        public void ReadFrom(FileSerializer ctx)
        {
            // Replaces all entries with the saved ones. Cars added to content since the save have
            // no entry until SyncWithSchema runs.
            _progressData = ctx.Read<Dictionary<int, CarProgress>>();
        }

        public void WriteTo(FileSerializer ctx)
        {
            ctx.Write(_progressData);
        }

        /// <summary>
        /// The car with the lowest id becomes available.
        /// </summary>
        public void LoadDefault()
        {
            foreach (Car car in Singleton<ContentManager>.Instance.Cars)
            {
                _progressData[car._id] = NewProgress(car);
            }

            // Entries are overwritten by id, not cleared first. With no cars in content, Min
            // throws InvalidOperationException.
            _progressData[_progressData.Keys.Min()]._isAvailable = true;
        }

        /// <summary>
        /// Hidden cars start with every customization at max level; all others start at -1.
        /// </summary>
        private static CarProgress NewProgress(Car car)
        {
            var customizations = ((Customization.ID[]) Enum.GetValues(typeof (Customization.ID)));
            var progress = new CarProgress();

            foreach (Customization.ID id in customizations)
            {
                if (car._hideInGarage)
                {
                    Customization information = Singleton<ContentManager>.Instance.FindCustomization(id);
                    // For a customization with four levels this stores 3, its last index.
                    progress._customizationLevels[id] = information._levels.Count()-1;
                }
                else
                {
                    progress._customizationLevels[id] = -1;
                }
            }
            return progress;
        }

        #endregion

        #region IEnumerable<CarProgress> Members

        public IEnumerator<CarProgress> GetEnumerator()
        {
            // Yields entries in dictionary order, without their car ids.
            return _progressData.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _progressData.Values.GetEnumerator();
        }
        #endregion
    }
}

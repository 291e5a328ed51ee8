using System;
using System.Linq;


namespace Valdaro.Gameplay {
    public static class Helpers {
        /// <summary>
        /// Picks one item with probability proportional to its weight. Weights should be
        /// non-negative.
        /// </summary>
        public static T GetRandomElementByWeight<T>(this System.Collections.Generic.IEnumerable<T> items,
            Func<T, float> weightSelector) {
            T[] itemsArray = items.ToArray();
            var totalWeight = itemsArray.Sum(weightSelector);
            // Seeded from the clock ticks, so two calls within the same tick produce the same
            // roll.
            var diceWeight = new Random(unchecked((int)DateTime.Now.Ticks)).NextDouble() * totalWeight;
            var weightSum = 0f;

            var selected = itemsArray.Select(weightedItem => new {Value = weightedItem, Weight = weightSelector(weightedItem)})
                .FirstOrDefault(weightedItem => (weightSum += weightedItem.Weight) >= diceWeight);

            // Returns default when the sequence is empty or no running sum reaches the roll.
            return selected != null ? selected.Value : default;
        }
    }
}

/*
 * Picks one item from a sequence at random, with each item's chance proportional to the weight the
 * selector returns for it.
 */
using System;
using System.Linq;


namespace Valdaro.Gameplay {
    public static class Helpers {
        private static readonly Random Dice = new Random();

        public static T GetRandomElementByWeight<T>(this System.Collections.Generic.IEnumerable<T> items,
            Func<T, float> weightSelector) {
            T[] itemsArray = items.ToArray();
            var totalWeight = itemsArray.Sum(weightSelector);
            var diceWeight = Dice.NextDouble() * totalWeight;
            var weightSum = 0f;

            // The running sum adds each weight in order and stops at the first item whose sum
            // reaches the roll; e.g. weights 2 and 6 give a total of 8, and a roll of 3.5 passes
            // the first item (sum 2) and stops at the second (sum 8).
            var selected = itemsArray.Select(weightedItem => new {Value = weightedItem, Weight = weightSelector(weightedItem)})
                .FirstOrDefault(weightedItem => (weightSum += weightedItem.Weight) >= diceWeight);

            // An empty sequence finds no match, so default(T) is returned.
            return selected != null ? selected.Value : default;
        }
    }
}

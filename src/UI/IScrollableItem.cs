/*
 * Contract for an item in a scrolling list, exposing its Transform and a default scale, both
 * read-only.
 */
using UnityEngine;

namespace Valdaro.UI
{
    public interface IScrollableItem
    {
        Transform Transform { get; }
        Vector3 DefaultScale { get; }
    }
}

/*
 * Wraps a transform as a scrollable item, keeping its starting local scale.
 */
using UnityEngine;

namespace Valdaro.UI
{
    public class SimpleScrollItem : IScrollableItem
    {
        public SimpleScrollItem(Transform t)
        {
            // Vector3 is a value type, so later rescaling of the transform leaves this unchanged.
            DefaultScale = t.localScale;
            Transform = t;
        }
        
        public Transform Transform { get; private set; }
        public Vector3 DefaultScale { get; private set; }
    }
}

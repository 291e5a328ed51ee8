using UnityEngine;

namespace Fox
{
    public static class FoxUtilities
    {
        /// <summary>
        /// Tablets have a screen aspect (long side over short side) below 1.5, e.g. 4:3.
        /// </summary>
        public static bool IsTabletScreen()
        {
            float longSide = Mathf.Max(Screen.width, Screen.height);
            float shortSide = Mathf.Min(Screen.width, Screen.height);
            return longSide / shortSide < 1.5f;
        }

        public static float RemapValue(float value, float inMin, float inMax, float outMin, float outMax)
        {
            return value.RemapValue(inMin, inMax, outMin, outMax);
        }
    }
}

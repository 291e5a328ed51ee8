using UnityEngine;

namespace Valdaro.Visuals
{
    /// <summary>
    /// Camera framing values used to place and cull gameplay objects.
    /// </summary>
    public interface IGameCamera
    {
        Rect DefaultBounds { get; }
        float AdjustmentOffset { get; }
        Camera Camera { get; }
        float ScreenMultiplier { get; }
        float OutsideViewDistance { get; }

        /// <summary>
        /// Returns the visible rectangle for the camera's original orthographic size plus the given
        /// offset, so callers can test a size before applying it.
        /// </summary>
        Rect CalcViewBounds(float orthoSizeOffset);
    }
}

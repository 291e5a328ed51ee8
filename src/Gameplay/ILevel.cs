/*
 * A level is an IGameComponent holding a left and a right platform at one height in the tower,
 * refreshed each frame and docked to by a lift.
 */
using Valdaro.Core;
using System.Collections.Generic;

namespace Valdaro.Gameplay
{
    public interface ILevel : IGameComponent
    {
        float YPosition { get; }
        int LevelInTower { get; }
        IPlatform LeftPlatform { get; }
        IPlatform RightPlatform { get; }
        IEnumerable<IPlatform> Platforms { get; }
        IEnumerable<IPassenger> Passengers { get; }

        void Refresh(float deltaTime, bool isCurrentObjective);
        bool HasColorPresent(IColorProfile colorProfile);
        /// <summary>
        /// Dock takes the lift and returns the passengers as an IEnumerable, while Undock takes no
        /// argument at all.
        /// </summary>
        IEnumerable<IPassenger> Dock(ILift lift);
        void Undock();
        void Activate();
    }
}

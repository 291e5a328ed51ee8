/*
 * Contract for a platform's visual. It is set up with a session, its floor in the objective and in
 * the tower, and a side. Gameplay can then show, hide, highlight, activate and color it, and
 * report passengers who arrive, leave or arrive confused.
 */
using Valdaro.Core;
using Valdaro.Gameplay;
using UnityEngine;
using System.Collections.Generic;

namespace Valdaro.Visuals
{
    public interface IPlatformVisual : IGameComponent
    {
        void Setup(IStageSession session, int floorInObjective, int floorInTower, bool isLeftSide);

        Transform Transform { get; }
        float Length { get; }
        bool WasManuallyGenerated { get; }

        void Show();
        void Hide();
        /// <summary>
        /// SetColor takes pending and auto-activate flags, while ResetToColor takes a fade time
        /// instead.
        /// </summary>
        void SetColor(IColorProfile color, bool isPending, bool autoActivateColor);
        void ShowFriendsOnPlatform(IEnumerable<string> users);
        void PassengerArrived(IPassenger passenger);
        void ConfusedPassengerArrived(IPassenger passenger);
        void PassengerLeft(IPassenger passenger);
        void Highlight();
        void Activate();
        void ResetToColor(IColorProfile color, float fadeTime);
    }
}

/*
 * Visual side of stage flow: it builds and sets up objective visuals, runs the transition between
 * objectives and calls back with an objective session, and raises ObjectiveTransitionStarted with
 * a DOTween Tweener and a tween setup.
 */
using DG.Tweening;
using Valdaro.Gameplay;
using UnityEngine;

namespace Valdaro.Services
{
    public interface IStageVisualsHandler
    {
        bool IsInTransition { get; }
        event System.Action<Tweener, Fox.UI.TweenSetup> ObjectiveTransitionStarted;

        void RunObjectiveTransition(IStageSession session, System.Action<IObjectiveSession> completedCallback);
        void ResetVisuals(IValdaroSession session, Core.Stage nextStage);
        void BuildStageVisuals(IObjectiveSession objectiveSession, Core.Stage stage);
        void SetupBuiltObjective(IObjectiveSession session, bool isPending);
        void PrepareForStageDestroy(IStageSession stageSession);
        Transform LevelParent { get; }
    }
}

/*
 * Keeps the stage scenery in step with gameplay. It listens to game manager events, stacks pooled
 * background panels for each built objective, shows a marker at the player's highest floor and
 * animates changes between objectives. In a transition, the scenery root and the objective roots
 * move onto _animationRoot, that root slides down by the previous objective's height, then the
 * objectives return to _levelParent and the lift settles. The shared state is the _backgrounds
 * list, the optional _endSection and menu instance, and the two root transforms; stage loads,
 * session ends and resets snap or tween those roots back to zero. Start must run first, because
 * every handler uses the game manager and camera it caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Visuals;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Valdaro.Services
{
    public class StageVisualsHandler : Singleton<StageVisualsHandler>, IStageVisualsHandler
    {
        //Initializers
        [UsedImplicitly]
        [SerializeField] private Transform _levelParent;
        /// <summary>
        /// Parent of the background panels, the end piece and the menu instance. Clearing and the
        /// parallax lookups search only beneath it.
        /// </summary>
        [SerializeField] private Transform _stageVisualsRoot;
        /// <summary>
        /// Moving parent used during objective transitions. Its local Y is tweened downward, and it
        /// is reset to zero before the next transition.
        /// </summary>
        [SerializeField] private Transform _animationRoot;
        
        /// <summary>
        /// Top floor marker. While shown it is parented to the matching platform; when hidden it
        /// goes back under this object's parent.
        /// </summary>
        [UsedImplicitly]
        [SerializeField] private GameObject _topFloorIndicator;
        
        [UsedImplicitly]
        [SerializeField] private ParticleSystem _topFloorFX;

        [UsedImplicitly]
        [SerializeField] private TweenSetup _objectiveChangeTween;
        [UsedImplicitly]
        [SerializeField] private TweenSetup _objectiveChangeLiftTween;
        [UsedImplicitly]
        [SerializeField] private TweenSetup _indicatorTween;
        
        //Editor
        [UsedImplicitly]
        [StageId] [SerializeField] private string _editorBuildStage;
        [UsedImplicitly]
        [HideInInspector] [SerializeField] private Transform _editorBuiltStage;

        //Maintainers
        [SerializeField] LogHelper _logger = LogHelper.CreateDefaults("StageVisuals");

        //Data
        private readonly List<StageBackground> _backgrounds = new List<StageBackground>();        

        //Dependencies
        private GameObject _endSection;
        /// <summary>
        /// Menu instance taken from the pool. StageLoaded treats null here as the sign that menu
        /// visuals still need building.
        /// </summary>
        private SimplePoolable _menuObject;
        private IGameManager _gameManager;
        private GameCamera _gameCamera;
        /// <summary>
        /// Camera default bounds, captured once in Start. BuildStageVisuals uses yMax to trim
        /// panels above the end section.
        /// </summary>
        private Rect _viewBounds;
        private IObjectPoolHandler _poolHandler;

        public event Action<Tweener, TweenSetup> ObjectiveTransitionStarted;
        
        /// <summary>
        /// True from the start of a scrolling transition until its tween has ended and the lift has
        /// stopped moving. A first, revived or restarted objective never sets it.
        /// </summary>
        public bool IsInTransition
        {
            get;
            private set;
        }
        
        public Transform LevelParent => _levelParent;

        /// <summary>
        /// Resolved on first use and cached in _poolHandler.
        /// </summary>
        private IObjectPoolHandler PoolHandler
        {
            get
            {
                return _poolHandler ?? (_poolHandler = this.GetPoolHandler());
            }
        }

        private Stage LastBuiltStage
        {
            get { return _gameManager.LastBuiltStage; }
        }

        /// <summary>
        /// Subscribes before anything is built, so later stage and objective events all reach this
        /// object. The level parent is shifted up once by the camera's adjustment offset, and that
        /// same offset is the base height for menu and background placement.
        /// </summary>
        private void Start()
        {
            _gameManager = this.GetGameManager();
            _gameManager.StageLoaded += StageLoaded;
            _gameManager.SessionDestroyed += SessionDestroyed;
            _gameManager.ObjectiveBuildStarted += BuildStageVisuals;
            _gameManager.ObjectiveLoaded += ObjectiveLoaded;
            _gameManager.ObjectiveStarted += ObjectiveStarted;
            _gameManager.NewHighestFloorAchieved += NewHighestFloorAchieved;
            
            _gameCamera = _gameManager.GameCamera;
            _viewBounds = _gameCamera.DefaultBounds;
            
            _levelParent.Translate(0f, _gameCamera.AdjustmentOffset, 0f);

            // Users still in the tutorial start without menu visuals. StageLoaded builds them
            // later if _menuObject is still null.
            if (_gameManager.UserStats.HasCompletedTutorial)
            {
                BuildStageMenuVisuals();
            }
            
            ResetIndicator();
        }

        private void ObjectiveStarted(IObjectiveSession session)
        {
            // Punches the marker's scale by 0.6 on X and Y and 0.1 on Z with two vibrations, timed
            // and eased by _indicatorTween.
            _topFloorIndicator.transform.DOPunchScale(new Vector3(0.6f,0.6f,0.1f), _indicatorTween.Duration, 2).ApplySettings(_indicatorTween);
        }
        
        private void ObjectiveLoaded(ObjectiveLoadedData data)
        {
            // Looks for the platform whose tower floor equals the user's best floor. When that
            // floor is not in this objective there is no match, and the marker is hidden.
            var topPlatform = data.StageSession.CurrentObjective.Platforms.FirstOrDefault(p => p.FloorInTower == _gameManager.UserStats.HighestFloor);

            if (topPlatform != null)
            {
                // Parenting first makes the marker travel with the platform during transitions.
                // The world position is then set at the camera's X, half a unit below the platform
                // and at Z 1, so a platform at y 12 puts the marker at y 11.5.
                _topFloorIndicator.transform.parent = topPlatform.Transform;
                var afterAdjust = new Vector3(_gameCamera.transform.localPosition.x, topPlatform.Transform.position.y - 0.5f, 1f);
                _topFloorIndicator.transform.position = afterAdjust;
                _topFloorIndicator.SetActive(true);
            }
            else
            {
                ResetIndicator();
            }
        }
        
        private void NewHighestFloorAchieved()
        {
            // Fades the labels out over 0.5 s and hides the line while the FX plays. After 1.1 s
            // the marker is hidden and unparented first, and only then are full alpha and the line
            // restored with zero duration, so the marker never reappears at the old floor.
            var labels = _topFloorIndicator.GetComponentsInChildren<TMPro.TextMeshPro>();
            var line = _topFloorIndicator.GetComponentInChildren<LineRenderer>();
            Action<bool> tween = (fade) =>
            {
                foreach (var text in labels)
                {
                    text.DOFade(fade ? 0f : 1f, fade ? 0.5f : 0f);
                }

                if (line != null)
                {
                    line.enabled = !fade;
                }
            };

            tween(true);
            _topFloorFX.Play();
            
            Delay(1.1f, () =>
            {
                ResetIndicator();
                tween(false);
            });
        }
        
        private void StageLoaded(StageLoadedData data)
        {
            // A new stage starts with the marker hidden and both roots snapped to zero, which
            // undoes any scroll left from the previous stage.
            _topFloorIndicator.SetActive(false);
            _animationRoot.localPosition = Vector3.zero;
            _stageVisualsRoot.localPosition = Vector3.zero;
            
            if(_menuObject == null)
            {
                BuildStageMenuVisuals();
            }
        }

        private void SessionDestroyed(ValdaroSession session, bool isRestart)
        {
            // A restart keeps the current scenery; only a full session end returns to the menu
            // layout.
            if (isRestart)
            {
                return;
            }
            
            _animationRoot.localPosition = Vector3.zero;
            _stageVisualsRoot.localPosition = Vector3.zero;          
            BuildStageMenuVisuals();
        }

        private void BuildStageMenuVisuals(GameObject menuPrefab = null)
        {
            // Passing false releases the end piece and every background panel, along with any
            // earlier menu instance.
            ClearObjectsIfNeeded(false);
            
            var translate = _gameCamera.AdjustmentOffset;
            var pos = new Vector3(0f, translate, 0f);
            
            //Main menu screen
            if (menuPrefab != null)
            {              
                _menuObject = PoolHandler.GetInstance<SimplePoolable>(menuPrefab, _stageVisualsRoot, pos);
            }
        }
        
        private void ReparentBackgrounds(Transform target, bool invert)
        {
            // Collects the parallax layers on each call, so it reaches whichever panels are under
            // the root at that moment. The invert flag is passed through unchanged.
            var parallaxes = _stageVisualsRoot.GetComponentsInChildren<ParallaxBackground>();
            for (int i = 0; i < parallaxes.Length; i++)
            {
                parallaxes[i].Attach(target, invert);
            }
        }
        
        private IEnumerator HandleObjectiveTransitionAsync(IStageSession session, Action<IObjectiveSession> callback)
        {
            var activeObjective = session.CurrentObjective;
            var prevObjective = session.PreviousObjective;
            var pendingObjective = session.PendingObjective;
            var delayedDestroyObjective = session.DelayedDestroyObjective;
            var lift = session.Lift;
            var stage = session.Stage;

            // A first objective, or one that was revived or restarted, has nothing to scroll away
            // from. Only the lift is settled, parallax returns to the camera, and IsInTransition
            // stays false.
            if (prevObjective == null || activeObjective.WasRevived || activeObjective.WasRestarted)
            {
                AnimateLiftInPlace(lift, activeObjective);
                ReparentBackgrounds(_gameCamera.transform, false);
                yield break;
            }

            IsInTransition = true;

            var duration = _objectiveChangeTween.Duration;
            var ease = _objectiveChangeTween.Ease;

            // Setting the parent keeps world positions, so detaching lets _animationRoot snap to
            // zero without moving the scenery. Every reparent below also keeps world positions, so
            // only the tween moves things.
            _stageVisualsRoot.parent = null;
            _animationRoot.localPosition = Vector3.zero;

            var spacing = ContentManager.Stages.Constants.LevelHeight;
            // The scroll distance is the previous objective's fixed movement, or its floor count
            // times the level height; 5 floors at a height of 2 slide the roots down 10 units.
            var movement = prevObjective.HasFixedMovement ? prevObjective.Objective.FixedTransitionMovement : prevObjective.Objective.NumberOfFloors * spacing;

            foreach (var background in _backgrounds)
            {
                background.transform.parent = _stageVisualsRoot;

                if (stage.Visuals.SupportsBackgroundScrolling)
                {
                    // A panel already below y -1 is moved up by movement times the panel count, so
                    // with 3 panels and movement 10 it jumps 30 units above its old place.
                    if (background.transform.position.y < -1.0f)
                    {
                        background.transform.Translate(0f, movement * _backgrounds.Count, 0f);
                    }
                }
            }

            // Everything that must scroll together goes under _animationRoot, including any
            // pending or delayed-destroy objective and the lift visual, so one tween moves them
            // all.
            _stageVisualsRoot.parent = _animationRoot;
            prevObjective.RootObject.parent = _animationRoot;
            activeObjective.RootObject.parent = _animationRoot;
            
            if (pendingObjective != null)
            {
                pendingObjective.RootObject.parent = _animationRoot;
            }

            if (delayedDestroyObjective != null)
            {
                delayedDestroyObjective.RootObject.parent = _animationRoot;
            }
            
            lift.Visual.Transform.parent = _animationRoot;
            ReparentBackgrounds(_animationRoot, true);

            // On completion, the callback gets the previous objective before the objectives go
            // back to _levelParent at their lowered world positions. The lift is sent into place
            // only after that.
            var tween = _animationRoot.DOLocalMoveY(-movement, duration).SetEase(ease).OnComplete(() =>
            {
                callback.SafeInvoke(prevObjective);
                activeObjective.RootObject.parent = _levelParent;

                if (pendingObjective != null)
                {
                    pendingObjective.RootObject.parent = _levelParent;
                }
                
                prevObjective.RootObject.parent = _levelParent;
                
                if (delayedDestroyObjective != null)
                {
                    delayedDestroyObjective.RootObject.parent = _levelParent;
                }

                AnimateLiftInPlace(lift, activeObjective);
            });
            
            ObjectiveTransitionStarted.SafeInvoke(tween, _objectiveChangeTween);

            // Also waits for the lift, which starts moving only in the completion callback above.
            while (tween.IsActive() || lift.IsMovingIntoPosition)
            {
                yield return null;
            }
            
            IsInTransition = false;
            ReparentBackgrounds(_gameCamera.transform, false);
        }

        private void AnimateLiftInPlace(ILift lift, IObjectiveSession activeObjective)
        {
            // The lift target is the first level of the active objective. Levels must not be
            // empty, since First throws on an empty sequence.
            var yPos = activeObjective.Levels.First().YPosition;
            lift.GetIntoPosition(_objectiveChangeLiftTween, yPos, _levelParent, activeObjective.Objective.LiftMovementDelay);
        }

        private void ResetIndicator()
        {
            // Moving the marker under this object's parent takes it off any platform, so it is no
            // longer carried with that objective.
            _topFloorIndicator.transform.parent = transform.parent;
            _topFloorIndicator.SetActive(false);
        }

        /// <summary>
        /// The menu instance is always returned to the pool. When saveStagebackground is true, the
        /// end piece and background panels are kept.
        /// </summary>
        private void ClearObjectsIfNeeded(bool saveStagebackground)
        {
            if (_menuObject != null)
            {
                PoolHandler.AddInstanceToPool(_menuObject);
                _menuObject = null;
            }

            if (saveStagebackground)
            {
                return;
            }
            
            if(_endSection != null)
            {
                Destroy(_endSection);
                _endSection = null;
            }
            
            foreach (var background in _backgrounds)
            {
                // Panels go back to the pool in play mode. Outside play mode they are removed with
                // DestroyImmediate, since Unity does not allow Destroy in edit mode.
                if(Application.isPlaying)
                {
                    PoolHandler.AddInstanceToPool(background);
                }
                else
                {
                    DestroyImmediate(background.gameObject);
                }
            }
            
            _backgrounds.Clear();
        }

        /// <summary>
        /// Runs on each ObjectiveBuildStarted and can also run outside play mode, where nothing is
        /// cleared first. Rebuilding the same stage keeps the existing panels; a different stage
        /// releases everything.
        /// </summary>
        public void BuildStageVisuals(IObjectiveSession objectiveSession, Stage stage)
        {
            if (Application.isPlaying)
            {
                ClearObjectsIfNeeded(stage == LastBuiltStage);
            }

            var hasEndSection = false;
            
            //First layer END
            if (objectiveSession != null)
            {
                // Only the last objective, of a stage whose visuals define an end piece, gets one.
                // It is placed at that objective's top edge: root Y plus its height.
                hasEndSection = objectiveSession.IsLastObjective && stage.Visuals.FirstLayerEndPiece != null;

                if(hasEndSection)
                {
                    var height = objectiveSession.RootObject.position.y + objectiveSession.Height;
                    var pos = new Vector3(0f, height, 0f);
                    
                    _endSection = Instantiate(stage.Visuals.FirstLayerEndPiece, pos, Quaternion.identity, _stageVisualsRoot);
                    
                    // Panels more than one unit above the camera bounds go back to the pool; with
                    // yMax at 10, anything above y 11 is released.
                    var toRemove = _backgrounds.Where(b => b.transform.position.y > _viewBounds.yMax + 1f).ToArray();
                    
                    foreach (var stageBackground in toRemove)
                    {
                        this.PoolHandler.AddInstanceToPool(stageBackground);
                        _backgrounds.Remove(stageBackground);                      
                    }
                }
            }
            
            //First layer BACKGROUND           
            if(stage == LastBuiltStage && _backgrounds.Any())
            {
                return; //no need to re-build panels
            }

            // Reaching here means a different stage or an empty list, so the stack is built from
            // the camera offset upward.
            var translate = _gameCamera.AdjustmentOffset;

            //spawn bg
            foreach (var panel in stage.Visuals.FirstLayerBackgrounds)
            {
                // Each panel starts where the previous one ended; with an offset of 0.5 and panels
                // 8 units tall, they land at 0.5, 8.5 and 16.5.
                var pos = new Vector3(0f, translate, 0f);
                StageBackground background = null;
                
                if (Application.isPlaying)
                {
                    background = PoolHandler.GetInstance<StageBackground>(panel, _stageVisualsRoot, pos);
                }
                else
                {
                    background = Instantiate(panel, pos, Quaternion.identity, _stageVisualsRoot).GetComponent<StageBackground>();
                }

                translate += background.Renderer.bounds.size.y;
                
                _backgrounds.Add(background);

                // With an end section, the loop stops once the first panel has been added.
                if(hasEndSection)
                {
                    break; //we only want to build until we reach the last bg panel.
                }
            }
        }

        public void SetupBuiltObjective(IObjectiveSession session, bool isPending)
        {
            
        }

        public void PrepareForStageDestroy(IStageSession stageSession)
        {
            ResetIndicator();
        }

        /// <summary>
        /// Starts the transition coroutine and returns at once. completedCallback receives the
        /// previous objective when the scroll tween ends.
        /// </summary>
        public void RunObjectiveTransition(IStageSession session, Action<IObjectiveSession> completedCallback)
        {
            StartCoroutine(HandleObjectiveTransitionAsync(session, completedCallback));
        }

        public void ResetVisuals(IValdaroSession session, Stage nextStage)
        {
            _logger.LogDebug("ResetVisuals");
            
            //if next stage is built again and is the same stage as the current session (typical case is a retry)
            var supportsReset = false;
            if (session != null && session.CurrentStage.Stage == LastBuiltStage)
            {
                supportsReset = true;
            }
            else if(session == null && nextStage == LastBuiltStage)
            {
                //backing to main menu, start next session with game visuals
                supportsReset = true;
            }

            // When the same stage continues, the roots and parallax ease back to zero over 0.4 s.
            // Otherwise the roots snap to zero and parallax is left alone.
            if(supportsReset)
            {
                _animationRoot.DOLocalMoveY(0f, 0.4f);
                _stageVisualsRoot.DOLocalMoveY(0f, 0.4f);
            }
            else
            {
                _animationRoot.localPosition = Vector3.zero;
                _stageVisualsRoot.localPosition = Vector3.zero;
            }
            
            if (!supportsReset)
            {
                return;
            }
           
            var parallaxes = _stageVisualsRoot.GetComponentsInChildren<ParallaxBackground>();
            for (int i = 0; i < parallaxes.Length; i++)
            {
                parallaxes[i].Reset(0.4f);
            }
        }       
    }
}

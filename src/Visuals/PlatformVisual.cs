/*
 * Drives the look of one tower platform: the floor number label, the tint material fades, optional
 * props, friend markers and a highlight pulse. Setup stores the session and floor data, shows the
 * platform and builds the props. SetColor then stores a color profile and makes the tint
 * transparent, and StartObjective or Activate fades it in. When that fade finishes, the tint
 * switches to an unlit shader and the default renderer is hidden; ResetToColor undoes this and
 * applies a new color. In edit mode no tweens run, so the color goes straight onto a private copy
 * of the material.
 */
using System.Collections.Generic;
using Fox;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using TMPro;
using UnityEngine;
using DG.Tweening;
using Fox.Extensions;
using UnityEngine.Serialization;

namespace Valdaro.Visuals
{
    public class PlatformVisual : GameComponent, IPlatformVisual
    {
        [UsedImplicitly, SerializeField] 
        private Transform _visualRoot;
        
        [UsedImplicitly, SerializeField]
        private TextMeshPro _levelText;
        
        [UsedImplicitly, SerializeField] 
        private RectTransform _levelTextTransform;

        [UsedImplicitly, SerializeField, FormerlySerializedAs("_renderer")] 
        private Renderer _tintRenderer;

        [UsedImplicitly, SerializeField] 
        private Renderer _defaultRenderer;

        [UsedImplicitly, SerializeField] 
        private string _stageId;
        
        [UsedImplicitly, SerializeField] 
        private string _objectiveId;
        
        [UsedImplicitly, SerializeField] 
        private int _floorInTower;

        [UsedImplicitly, SerializeField] 
        private bool _isLeftSide;

        [UsedImplicitly, SerializeField]
        private GameObject _propsPrefab;

        [UsedImplicitly, SerializeField] 
        private bool _isSharedPlatform;
        
        [UsedImplicitly, SerializeField] 
        private GameObject _friendVisualizerPrefab;
        
        [UsedImplicitly, SerializeField] 
        private Transform _friendsRoot;

        [UsedImplicitly, SerializeField] 
        private bool _useDynamicFloorNumberPlacement = true;

        /// <summary>
        /// Looping pulse started by Highlight and stopped in PassengerArrived.
        /// </summary>
        private Tweener _highlightTween;
        private IColorProfile _colorProfile;
        private IStageSession _session;
        /// <summary>
        /// Per-instance copy of the shared material, used in edit mode so recoloring this platform
        /// does not change the shared asset.
        /// </summary>
        private Material _editorTimeMaterial;
        /// <summary>
        /// Floor index within the objective; it staggers the label slide-in by 0.2 s per floor.
        /// </summary>
        private int _floorInObjective;
        private PlatformProps _props;
        /// <summary>
        /// Tint color saved just before SetColor makes the material transparent; Highlight pulses
        /// toward it.
        /// </summary>
        private Color _startColor;
        /// <summary>
        /// Saved in Start and put back by ResetToColor after the unlit shader has replaced it.
        /// </summary>
        private Shader _defaultShader;
        private const float FadeTime = 1f;

        public string ObjectiveId { get => _objectiveId;
            set => _objectiveId = value;
        }

        public bool IsLeftSide { get => _isLeftSide;
            set => _isLeftSide = value;
        }

        public int FloorInTower { get => _floorInTower; 
            set => _floorInTower = value;
        }

        public Renderer TintRenderer { get => _tintRenderer;
            set => _tintRenderer = value;
        }

        public string StageId {
            get => _stageId;
            set => _stageId = value;
        }

        public Transform Transform => transform;

        /// <summary>
        /// Width of the tint renderer's world-space bounds along x.
        /// </summary>
        public float Length => _tintRenderer.bounds.size.x;

        /// <summary>
        /// A platform whose ObjectiveId is set counts as manually generated: Setup does not mirror
        /// it, and Hide affects only such platforms.
        /// </summary>
        public bool WasManuallyGenerated => !string.IsNullOrEmpty(ObjectiveId);
        
        /// <summary>
        /// Reading Renderer.material gives this renderer its own material instance, so later shader
        /// swaps affect only this platform.
        /// </summary>
        private void Start()
        {
            _defaultShader = _tintRenderer.material.shader;
        }

        public override string ToString()
        {
            return $"Objective{ObjectiveId}-Level{FloorInTower}:{(IsLeftSide ? "Left" : "Right")}";
        }
        
        /// <summary>
        /// Fades the tint in with a 1 s delay. If a label exists and dynamic placement is on, it
        /// slides from where Setup placed it to the x for (0.92, 0.5), starting later on higher
        /// floors: floor 3 waits 0.6 s.
        /// </summary>
        public override void StartObjective(IObjectiveSession session)
        {
            base.StartObjective(session);

            ActivateInternal(FadeTime, false);
            
            if (_levelTextTransform == null || !_useDynamicFloorNumberPlacement)
            {
                return;
            }
            
            var x = _levelTextTransform.GetScreenSpacePosition(new Vector2(0.92f,0.5f), this.GetScreenManager().Canvas.worldCamera).x;
            _levelTextTransform.DOMoveX(x, 0.2f).SetEase(Ease.OutBack).SetDelay(_floorInObjective * 0.2f);
        }
        
        /// <summary>
        /// All four keys must match; the stage is compared through its property, the rest through
        /// their fields.
        /// </summary>
        public bool IsPlatform(string stageId, string objectiveId, int level, bool leftSide)
        {
            return StageId == stageId && _objectiveId == objectiveId && _floorInTower == level && _isLeftSide == leftSide;
        }

        /// <summary>
        /// Does nothing for a neutral profile and expects SetColor to have stored a profile first.
        /// </summary>
        private void ActivateInternal(float duration, bool immediate)
        {
            if (_colorProfile.IsNeutral)
            {
                return;
            }

            if (Application.isPlaying)
            {
                // Kills any running fade so two fades never fight over the alpha.
                _tintRenderer.material.DOKill();
                // The delay is 1 s only for a call that is not immediate and has a positive
                // duration; Activate passes immediate, so its fade starts at once.
                _ = _tintRenderer.material.DOFade(1, duration).SetEase(Ease.OutBack).SetDelay(!immediate && duration > 0 ? 1 : 0)
                    .OnComplete(() =>
                                {
                                    // Once the tint is opaque it takes over fully: the default
                                    // renderer is hidden and the unlit shader is set.
                                    if (_defaultRenderer != null)
                                    {
                                        _defaultRenderer.gameObject.SetActive(false);
                                    }
                                    _tintRenderer.material.shader = ContentManager.Shaders.FoxUnlit;
                                });
            }
            else
            {
                // The copy is made once and reused on later calls.
                if (_editorTimeMaterial == null)
                {
                    _editorTimeMaterial = new Material(_tintRenderer.sharedMaterial);
                }
                _tintRenderer.sharedMaterial = _editorTimeMaterial;
                _tintRenderer.sharedMaterial.color = _colorProfile.BaseColor;
            }
        }

        /// <summary>
        /// Frees the edit-mode material copy, if one was made.
        /// </summary>
        public void DestroyInEditor()
        {
            if (_editorTimeMaterial != null)
            {
                DestroyImmediate(_editorTimeMaterial);
            }
        }

        /// <summary>
        /// Stores the session and floor data; the floor number is set on both sides but shown only
        /// on the right-side platform.
        /// </summary>
        public void Setup(IStageSession session, int floorInObjective, int floorInTower, bool isLeftSide)
        {
            _session = session;
            _isLeftSide = isLeftSide;
            _floorInTower = floorInTower;
            _floorInObjective = floorInObjective;
            
            if (_levelText != null)
            {
                _levelText.SetText(floorInTower.ToString());
                _levelText.gameObject.SetActive(!isLeftSide);

                if (_useDynamicFloorNumberPlacement)
                {
                    // Places the label at the x for (1.3, 0.5) so StartObjective can later slide
                    // it in; ForceUpdateRectTransforms applies the move at once.
                    var x = _levelTextTransform.GetScreenSpacePosition(new Vector2(1.3f, 0.5f), this.GetScreenManager().Canvas.worldCamera).x;
                    _levelTextTransform.position = _levelTextTransform.position.ReplaceX(x);
                    _levelTextTransform.ForceUpdateRectTransforms();
                }
            }

            // Generated left-side platforms are mirrored by setting the z scale to -1; manually
            // generated ones keep their scale.
            if (isLeftSide && !WasManuallyGenerated)
            {
                transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, -1);
            }

            Show();

            if (_propsPrefab == null)
            {
                return;
            }

            // In play mode the props come from the session pool, and Destroy returns them to it;
            // in edit mode they are plain instances.
            if (Application.isPlaying)
            {
              _props = _session.PoolHandler.GetInstance<PlatformProps>(_propsPrefab, _visualRoot).GetComponent<PlatformProps>();  
            }
            else
            {
                _props = Instantiate(_propsPrefab, _visualRoot).GetComponent<PlatformProps>();  
            }
            _props.name = "Props";
            _props.Build(isLeftSide);
        }

        /// <summary>
        /// A null profile is ignored. In play mode the current tint color is saved for Highlight,
        /// and the material takes the profile's color at zero alpha, ready for the fade in
        /// ActivateInternal. A non-neutral profile also marks the props as the target.
        /// </summary>
        public void SetColor(IColorProfile color, bool isPending, bool autoActivateColor)
        {
            if (color == null)
            {
                return;
            }
            
            if (Application.isPlaying)
            {
                _startColor = _tintRenderer.material.color;
                var transparentColor = color.BaseColor;
                transparentColor.a = 0F;
                _tintRenderer.material.color = transparentColor;
            }

            _tintRenderer.gameObject.SetActive(true);

            _colorProfile = color;

            if (!_colorProfile.IsNeutral && _props != null)
            {
                _props.SetAsTarget();
            }
            
            if (autoActivateColor)
            {
                Activate();
            }
        }

        public void Activate()
        {
            ActivateInternal(FadeTime, true);
        }

        /// <summary>
        /// Undoes the activated look: it stops fades, shows the default renderer, restores the
        /// shader saved in Start and fades the tint out. It then applies the new profile with
        /// auto-activation off, so the tint stays transparent until Activate is called.
        /// </summary>
        public void ResetToColor(IColorProfile color, float fadeTime)
        {
            _tintRenderer.material.DOKill();
            
            if (_defaultRenderer != null)
            {
                _defaultRenderer.gameObject.SetActive(true);
            }
            _tintRenderer.material.shader = _defaultShader;
            _ = _tintRenderer.material.DOFade(0, fadeTime).SetEase(Ease.OutBack).OnComplete(() =>
            {
                SetColor(color, false, false);
            });
        }

        /// <summary>
        /// Creates one marker for each user under _friendsRoot, mirrored on left-side platforms,
        /// each moved to last sibling so their order follows the sequence.
        /// </summary>
        public void ShowFriendsOnPlatform(IEnumerable<string> users)
        {
            foreach (var user in users)
            {
                var friendVisualizer = Instantiate(_friendVisualizerPrefab, _friendsRoot).GetComponent<FriendVisualizer>();
                if (IsLeftSide)
                {
                    friendVisualizer.transform.localScale = new Vector3(-1, 1, 1);
                }
                friendVisualizer.Init(user);
                friendVisualizer.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Kill(false) stops the pulse where it is without completing it, and a 0.3 s tween then
        /// brings the color back to the profile's base color; nothing happens if Highlight was
        /// never called.
        /// </summary>
        public void PassengerArrived(IPassenger passenger)
        {
            if (_highlightTween != null)
            {
                _highlightTween.Kill(false);
                _tintRenderer.material.DOColor(_colorProfile.BaseColor, 0.3F);
            }
        }

        public void ConfusedPassengerArrived(IPassenger passenger)
        {
        }

        public void PassengerLeft(IPassenger passenger)
        {
            
        }

        /// <summary>
        /// Enables the tint. A shared platform is also set straight to full opacity, through a
        /// zero-length fade after any running tween is killed.
        /// </summary>
        public void Show()
        {
            _tintRenderer.enabled = true;
            if (!_isSharedPlatform)
            {
                return;
            }
            
            _tintRenderer.material.DOKill();
            _tintRenderer.material.SetAlpha(0F);
            _tintRenderer.material.DOFade(1F, 0f);
        }

        /// <summary>
        /// Only a shared platform that was manually generated is hidden; every other platform
        /// ignores this call.
        /// </summary>
        public void Hide()
        {
            if (WasManuallyGenerated && _isSharedPlatform)
            {
                _tintRenderer.enabled = false;
            }
        }

        public void Highlight()
        {
            // Loops without end, going back and forth between the current color and _startColor,
            // each leg lasting 0.6 s.
            _highlightTween = _tintRenderer.material.DOColor(_startColor, 0.6F).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            // Stops material tweens so none keep running on this object after it is destroyed.
            _tintRenderer.material.DOKill();
        }

        /// <summary>
        /// Hands pooled props back to the session pool taken in Setup.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            
            if (_props != null)
            {
                _session.PoolHandler.AddInstanceToPool(_props);
            }
        }
    }
}

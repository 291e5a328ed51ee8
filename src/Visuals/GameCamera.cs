/*
 * Drives the gameplay camera's orthographic size and height from game-manager events and a
 * per-frame session update, and blends the intro camera's projection. Awake measures the view
 * bounds, moves the parent rig by the negated bottom edge, and scales the ortho size by the
 * screen's aspect against a phone or tablet reference before subscribing to events. Each loaded
 * objective sets a target size and height through SetTargetSize. Objective transitions tween
 * toward these targets, while SessionUpdate eases toward them during play, scaled by lift speed
 * and height. After stage completion, the outro handling follows the lift and grows the view from
 * the gift area toward the target size.
 */
using System;
using System.Collections;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using Valdaro.UI;
using UnityEngine;

namespace Valdaro.Visuals
{
  public class GameCamera : FoxBase, IGameCamera
  {
    [UsedImplicitly]
    [SerializeField]
    Camera _camera;

    [UsedImplicitly]
    [SerializeField]
    bool _forcePhoneScreen;

    [UsedImplicitly]
    [SerializeField]
    Animator _animator;

    [UsedImplicitly]
    [SerializeField]
    Camera _introCamera;

    [UsedImplicitly]
    [SerializeField]
    SpriteRenderer _introPlane;

    [UsedImplicitly]
    [SerializeField]
    float _defaultZoomFactor = 1;

    [UsedImplicitly]
    [SerializeField]
    float _closeUpZoomFactor = 0.8f;

    [UsedImplicitly]
    [SerializeField]
    float _cameraZoomSpeed = 5;

    [UsedImplicitly]
    [SerializeField]
    float _verticalOffsetFromLift = 5.65f;

    [UsedImplicitly]
    [SerializeField]
    float _defaultWidth = 4.865747f;

    [UsedImplicitly]
    [SerializeField]
    float _referenceYMovement = 1;

    [UsedImplicitly]
    [SerializeField]
    CameraShake _cameraShake;

    /// <summary>
    /// An objective with this many floors keeps the base size and height; with 8 floors both
    /// double, unless the objective sets its own offsets.
    /// </summary>
    const int DefaultFloorCount = 4;
    /// <summary>
    /// These are reference height-to-width ratios; Awake divides the real Screen.height /
    /// Screen.width by one of them.
    /// </summary>
    const float DefaultRatioPhone = 16f / 9f;
    const float DefaultRatioTablet = 4f / 3f;

    [UsedImplicitly]
    [SerializeField]
    float _fov = 60;

    [UsedImplicitly]
    [SerializeField]
    float _near = 0.3f;

    [UsedImplicitly]
    [SerializeField]
    float _far = 1000;

    /// <summary>
    /// This holds the lift height when the gift area was reached; HandleOutroCamera measures
    /// further lift travel from it.
    /// </summary>
    float _giftAreaLiftY;
    float _currentZoomFactor;
    IGameManager _gameManager;
    ITutorialManager _tutorialManager;

    public float DefaultWidth { get { return _defaultWidth; } }
    public Rect DefaultBounds { get { return _defaultBounds; } }
    public float AdjustmentOffset { get { return _adjustmentOffset; } }
    public Camera Camera { get { return _camera; } }
    public float ScreenMultiplier { get { return _screenMultiplier; } }
    public float OutsideViewDistance { get { return _outsideViewDistance; } }

    Rect _defaultBounds;
    float _cameraOriginalSize;
    Vector3 _startPosition;
    float _targetOrthoSize;
    float _targetY;
    float _liftPos;
    float _adjustmentOffset;
    bool _animatingCamera;
    bool _outroGiftCollected;
    float _objectiveStartSize;
    bool _animatingToOutroCamera;
    float _screenMultiplier;
    bool _giftAreaReached;
    float _giftAreaOrthoSize;
    float _camDefaultZoomSpeed;
    float _ratioAdjustment;
    float _widthHeightAspect;
    float _outsideViewDistance;
    float _lastOrthoSize;
    float _cameraDefaultOrtoSize;
    /// <summary>
    /// x holds the ortho size and y the camera's local y at game over; SessionRevived restores
    /// both.
    /// </summary>
    Vector2 GameOverSizeAndPos;
    ValdaroScreenManager _screenManager;

    void Awake()
    {
      // _forcePhoneScreen only counts in the editor; on devices the tablet check alone decides.
      var mustUsePhoneScreen = Application.isEditor && _forcePhoneScreen;
      var useTabletScreen = FoxUtilities.IsTabletScreen() && !mustUsePhoneScreen;
      _startPosition = _camera.transform.localPosition;
      // These first bounds exist only to derive _adjustmentOffset; they are measured again once
      // the parent has moved.
      _defaultBounds = CalcViewBounds();
      _screenMultiplier = useTabletScreen ? 1.3333333f : 1;
      _camDefaultZoomSpeed = _cameraZoomSpeed;
      // Negating the bottom edge, for example yMin -3.2 gives an offset of 3.2, raises the rig so
      // the bottom of the view lands at world y 0.
      _adjustmentOffset = -_defaultBounds.yMin;
      transform.parent.Translate(0, _adjustmentOffset, 0, Space.World);
      _defaultBounds = CalcViewBounds();
      _gameManager = this.GetGameManager();
      _screenManager = this.GetScreenManager();
      _tutorialManager = this.GetTutorialManager();
      _tutorialManager.TutorialStarted += TutorialStarted;
      _tutorialManager.DisableIntroCam += DisableIntroCam;
      _gameManager.SessionUpdate += SessionUpdate;
      _gameManager.ObjectiveCompleted += ObjectiveCompleted;
      _gameManager.PassengerDied += () => _cameraShake.Shake(0);
      _gameManager.ObjectiveLoaded += ObjectiveLoaded;
      _gameManager.SessionRevived += SessionRevived;
      _gameManager.StageLoaded += StageLoaded;
      _gameManager.StageCompleted += StageCompleted;
      _gameManager.StageOutroCompleted += StageOutroCompleted;
      _gameManager.GameOver += (obj) => {
        _cameraShake.Shake(1.15f);
        GameOverSizeAndPos = new Vector2(_camera.orthographicSize, _camera.transform.localPosition.y);
        SetCameraToLiftSelectorValues(0.5f, 1);
      };
      this.GetStageVisualsHandler().ObjectiveTransitionStarted += TransitionStarted;
      var screenRatio = (float)Screen.height / Screen.width;
      var defaultRatio = useTabletScreen ? DefaultRatioTablet : DefaultRatioPhone;
      // For example, a 1080x2340 portrait screen gives a ratio of 2.167; against the phone
      // reference of 1.778 that makes an adjustment of about 1.219, so the ortho size grows by
      // about 22%.
      _ratioAdjustment = screenRatio / defaultRatio;
      // The unscaled size is kept because SetTargetSize starts from it and applies
      // _ratioAdjustment itself.
      _cameraOriginalSize = _camera.orthographicSize;
      _camera.orthographicSize *= _ratioAdjustment;
      _cameraDefaultOrtoSize = _camera.orthographicSize;
      _widthHeightAspect = (float)Screen.width / Screen.height;
      // On taller screens (adjustment above 1) the intro camera moves up, and the lift offset used
      // for every target height rises by the same amount, for example 0.219 with a reference of 1.
      var yMove = (_ratioAdjustment - 1) * _referenceYMovement;
      _introCamera.transform.parent.DOLocalMoveY(yMove, 3f).SetDelay(1).SetEase(Ease.InOutSine);
      _introPlane.DOFade(0, 1).SetDelay(0.6f);
      _verticalOffsetFromLift += yMove;
      UpdateOffScreenDistance();
    }

    /// <summary>
    /// A skipped objective does not shake the camera.
    /// </summary>
    void ObjectiveCompleted(ObjectiveCompletedData objectiveCompletedData)
    {
      if (!objectiveCompletedData.WasSkipped) {
        _cameraShake.Shake(0.95f);
      }
    }

    void Start()
    {
      // Players who have finished the tutorial lose the intro camera at once; otherwise the
      // tutorial manager's DisableIntroCam event removes it later.
      if (_gameManager.UserStats.HasCompletedTutorial)
        DisableIntroCam();
    }

    void TutorialStarted()
    {
      // After 4.6 seconds the intro camera starts blending to orthographic and the UI canvas
      // appears.
      Delay(4.6f, () => {
        SwitchCameraMode(true);
        _screenManager.Canvas.enabled = true;
      });
    }

    void DisableIntroCam()
    {
      // This destroys the intro camera's whole parent. Any running projection blend stops because
      // LerpFromTo checks the camera against null each frame.
      Destroy(_introCamera.transform.parent.gameObject);
      _camera.enabled = true;
      _screenManager.Canvas.enabled = true;
    }

    void UpdateOffScreenDistance()
    {
      // Screen pixel (0,0) converted to world space gives the left edge, and its absolute x is the
      // distance from world x 0 to that edge.
      _outsideViewDistance = Mathf.Abs(_camera.ScreenToWorldPoint(Vector3.zero).x);
    }

    void StageOutroCompleted(StageOutroCompletedData obj)
    {
    }

    void StageCompleted(StageCompletedData obj)
    {
      // Subscribing to this stage's gift lets the camera react when the outro reaches the gift
      // area and when the gift is collected.
      _cameraShake.Shake(0.95f);
      obj.Gift.Collected += GiftCollected;
      obj.Gift.GiftAreaReached += GiftAreaReached;
      AnimateOutroCamera();
    }

    void GiftAreaReached(GiftItem obj)
    {
      _giftAreaReached = true;
      // The lift height and ortho size captured here are the start point of the outro zoom in
      // HandleOutroCamera.
      _giftAreaLiftY = _gameManager.StageSession.Lift.YPosition;
      _giftAreaOrthoSize = _camera.orthographicSize;
      // Targets are recomputed from the stage's first objective, so the outro zoom ends at that
      // objective's size.
      SetTargetSize(_gameManager.StageSession.Stage.Objectives[0]);
    }

    void StageLoaded(StageLoadedData obj)
    {
      _outroGiftCollected = false;
      _giftAreaReached = false;
      // This restores the zoom speed that AnimateOutroCamera changed during the previous stage's
      // outro.
      _cameraZoomSpeed = _camDefaultZoomSpeed;
    }

    void ObjectiveLoaded(ObjectiveLoadedData data)
    {
      SetTargetSize(data.Objective);

      // Level 1 snaps straight to its start size and height instead of waiting for a transition
      // tween.
      if (data.Objective.LevelNumber == 1) {
        _camera.orthographicSize = _objectiveStartSize;
        transform.localPosition =
            new Vector3(transform.localPosition.x, _targetY, transform.localPosition.z);
      }
    }

    void SetTargetSize(Objective objective)
    {
      // The start size always adds the offset and shrinks by the close-up factor when zoom is on;
      // for example original 5, offset 1 and zoom give 4.8. This value is not ratio-adjusted.
      _objectiveStartSize = _cameraOriginalSize + objective.CameraSizeOffset;

      if (objective.UseCameraZoom) {
        _objectiveStartSize *= _closeUpZoomFactor;
      }

      _targetOrthoSize = _cameraOriginalSize;
      // Worked example on a 16:9 screen with no offsets and 6 floors: amount is 1.5, so the target
      // size is 5 * 1.5 = 7.5 and the target height is 5.65 * 1.5 = 8.475.
      var amount = objective.NumberOfFloors / (float)DefaultFloorCount;

      // An explicit size offset replaces the floor scaling rather than adding to it.
      if (objective.HasCameraSizeOffset) {
        _targetOrthoSize += objective.CameraSizeOffset;
      } else {
        _targetOrthoSize *= amount;
      }

      // The ratio adjustment is applied last, so it scales both the offset and the floor-based
      // size.
      _targetOrthoSize *= _ratioAdjustment;

      _targetY = _verticalOffsetFromLift;

      // Height follows the same rule: an explicit offset replaces the floor scaling.
      if (objective.HasCameraOffset) {
        _targetY += objective.CameraOffset;
      } else {
        _targetY *= amount;
      }

      UpdateOffScreenDistance();
    }

    void GiftCollected(GiftItem obj)
    {
      _outroGiftCollected = true;
      // This moves the camera itself to the gift's end marker over 2 seconds. The flag stops
      // HandleOutroCamera from following the lift so the two movements don't compete.
      _camera.transform.DOMoveY(obj.CameraEndPosition.position.y, 2).SetEase(Ease.OutSine);
    }

    void TransitionStarted(Tweener tween, TweenSetup ts)
    {
      // Using the transition's own delay and duration keeps the camera tween in step with the
      // stage visuals.
      AnimateCamera(ts.Delay, ts.Duration);
    }

    void SessionRevived(IStageSession obj)
    {
      // This puts back the size and height saved at game over, undoing the lift-selector view.
      _camera.orthographicSize = GameOverSizeAndPos.x;
      _camera.transform.DOLocalMoveY(GameOverSizeAndPos.y, 0);
    }

    public void SetCameraToLiftSelectorValues(float duration = 0f, float delay = 0)
    {
      // The camera returns to the ratio-adjusted default size and its starting local y; GameOver
      // calls this with 0.5 seconds and a 1 second delay.
      _camera.DOOrthoSize(_cameraDefaultOrtoSize, duration).SetDelay(delay);
      _camera.transform.DOLocalMoveY(_startPosition.y, duration).SetDelay(delay);
    }

    void AnimateCamera(float delay, float duration)
    {
      _animatingCamera = true;
      // DOKill stops tweens on the Camera component, such as an ortho-size tween, so they don't
      // fight the new one. The flag blocks HandleGameCamera's easing until OnComplete clears it.
      _camera.DOKill();
      _camera.DOOrthoSize(_targetOrthoSize, duration).SetDelay(delay).SetEase(Ease.InOutSine);

      // The target keeps this rig's x and z while the tween moves the camera's own transform.
      _camera.transform.DOLocalMove(
          new Vector3(transform.localPosition.x, _targetY, transform.localPosition.z), duration)
          .SetDelay(delay).SetEase(Ease.InOutSine).OnComplete(() => {
            _animatingCamera = false;
            UpdateOffScreenDistance();
          });
    }

    void SessionUpdate(IStageSession session, float deltaTime)
    {
      // Any other session state leaves the camera untouched.
      switch (session.State) {
      case SessionState.Running:
      case SessionState.Paused:
        HandleGameCamera(session, deltaTime);
        break;
      case SessionState.Completed:
        HandleOutroCamera(session, deltaTime);
        break;
      }
    }

    void HandleGameCamera(IStageSession session, float deltaTime)
    {
      if (session.Lift == null) {
        return;
      }

      // A lift height from 0 to 10 becomes a 0 to 1 offset on the target height. Zoom runs from
      // _closeUpZoomFactor when the lift stands still to _defaultZoomFactor at speed 0.8.
      _liftPos = FoxUtilities.RemapValue(session.Lift.YPosition, 0, 10, 0, 1);
      _currentZoomFactor = FoxUtilities.RemapValue(Mathf.Abs(session.Lift.Speed), 0, 0.8f, _closeUpZoomFactor,
          _defaultZoomFactor);

      // Both values are computed even when zoom is off, because HandleOutroCamera reuses
      // _currentZoomFactor.
      if (!session.CurrentObjective.Objective.UseCameraZoom) {
        return;
      }

      if (_animatingCamera) {
        return;
      }

      // The easing fraction is SmoothStep(deltaTime * speed): at 60 fps and speed 5 that is about
      // 0.02 per frame, and it reaches 1 once deltaTime * speed is 1 or more, which snaps the
      // camera.
      transform.localPosition = Vector3.Lerp(transform.localPosition,
          new Vector3(transform.localPosition.x, _liftPos + _targetY, transform.localPosition.z),
          Mathf.SmoothStep(0, 1, deltaTime * _cameraZoomSpeed));
      var targetSize = _targetOrthoSize * _currentZoomFactor;
      _camera.orthographicSize = Mathf.Lerp(_camera.orthographicSize, targetSize,
          Mathf.SmoothStep(0, 1, deltaTime * _cameraZoomSpeed));

      // The off-screen distance is only measured again after the size has drifted more than 0.1
      // since the last measurement.
      if (Math.Abs(_camera.orthographicSize - _lastOrthoSize) > 0.1) {
        UpdateOffScreenDistance();
        _lastOrthoSize = _camera.orthographicSize;
      }
    }

    void HandleOutroCamera(IStageSession session, float deltaTime)
    {
      var lift = session.Lift;

      if (lift != null && !_outroGiftCollected) {
        // The rig follows 4 units above the lift visual and only moves upward, never back down.
        var newY = lift.Visual.Transform.localPosition.y + 4;
        Vector3 newPos = transform.localPosition.ReplaceY(newY);

        if (transform.localPosition.y < newY) {
          transform.localPosition = Vector3.Lerp(transform.localPosition, newPos,
              Mathf.SmoothStep(0, 1, deltaTime * _cameraZoomSpeed));
        }

        // Until the gift area is reached the size keeps easing toward the zoom target; after that
        // it follows the lift's progress instead.
        if (!_giftAreaReached) {
          var targetSize = _targetOrthoSize * _currentZoomFactor;
          _camera.orthographicSize = Mathf.Lerp(_camera.orthographicSize, targetSize,
              Mathf.SmoothStep(0, 1, deltaTime * _cameraZoomSpeed));
        }
      }

      if (_giftAreaReached && lift != null) {
        // The climb is remapped from 0 to 5 units onto 0 to 1; for example, 2.5 units up gives
        // 0.5, halfway between the captured size and the target. Mathf.Lerp clamps, so beyond 5
        // units the size stays at the target.
        var diff = lift.YPosition - _giftAreaLiftY;
        var liftHeight = FoxUtilities.RemapValue(diff, 0, 5, 0, 1);
        _camera.orthographicSize = Mathf.Lerp(_giftAreaOrthoSize, _targetOrthoSize, liftHeight);
      }
    }

    void AnimateOutroCamera()
    {
      // The speed drops to a third, then rises over 2 seconds to five times that third; for
      // example 5 becomes 1.67 and then 8.33.
      _cameraZoomSpeed = _cameraZoomSpeed / 3;
      DOTween.To(() => { return _cameraZoomSpeed; },
              x => _cameraZoomSpeed = x, _cameraZoomSpeed * 5, 2)
          .SetEase(Ease.InSine);
    }

    Matrix4x4 MatrixLerp(Matrix4x4 from, Matrix4x4 to, float time)
    {
      var res = new Matrix4x4();

      // Each of the 16 matrix entries is interpolated on its own through the single-index
      // accessor.
      for (var i = 0; i < 16; i++) {
        res[i] = Mathf.Lerp(from[i], to[i], time);
      }

      return res;
    }

    IEnumerator LerpFromTo(Camera cam, Matrix4x4 src, Matrix4x4 dest, float duration, float ease, bool reverse)
    {
      var startTime = Time.time;

      while (cam != null && Time.time - startTime < duration) {
        float step;

        if (reverse) {
          // With reverse set, step = 1 - (1 - t)^ease, which moves fast early: with ease 8, t =
          // 0.25 already gives about 0.90.
          step = 1 - Mathf.Pow(1 - ((Time.time - startTime) / duration), ease);
        } else {
          step = Mathf.Pow((Time.time - startTime) / duration, ease);
        }

        cam.projectionMatrix = MatrixLerp(src, dest, step);
        // Yielding any non-null value waits one frame, so the matrix updates once per frame.
        yield return 1;
      }

      // The loop exits before t reaches 1, so the exact destination is set at the end.
      if (cam != null) {
        cam.projectionMatrix = dest;
      }
    }

    Coroutine BlendToMatrix(Camera cam, Matrix4x4 targetMatrix, float duration, float ease, bool reverse)
    {
      // StopAllCoroutines stops every coroutine on this component, so only one blend ever runs.
      StopAllCoroutines();
      return StartCoroutine(LerpFromTo(cam, cam.projectionMatrix, targetMatrix, duration, ease, reverse));
    }

    void SwitchCameraMode(bool orthographic)
    {
      var size = _camera.orthographicSize;
      // The ortho half-height is the gameplay camera's current size, and the half-width is that
      // size times the width/height aspect, so the blend ends on the gameplay framing.
      Matrix4x4 destination = orthographic
          ? Matrix4x4.Ortho(-size * _widthHeightAspect, size * _widthHeightAspect, -size, size, _near, _far)
          : Matrix4x4.Perspective(_fov, _widthHeightAspect, _near, _far);
      // The blend runs on the intro camera over 2 seconds with ease 8 in reverse mode.
      BlendToMatrix(_introCamera, destination, 2, 8, true);
    }

    public Rect CalcViewBounds(float orthoSizeOffset = 0)
    {
      // Two rays start origSize above and below the camera and point along its forward. Their hit
      // distances set the depth at which the bottom-left and top-right viewport corners become
      // world points. A ray that misses leaves a distance of 0.
      var origSize = _cameraOriginalSize + orthoSizeOffset;
      var cameraTransform = _camera.transform;
      var camPos = _camera.transform.position;
      var castingRayTop = new Ray(camPos + (cameraTransform.up * origSize), cameraTransform.forward);
      var castingRayBottom = new Ray(camPos + (cameraTransform.up * -origSize), cameraTransform.forward);
      Physics.Raycast(castingRayTop, out var hitTop);
      Physics.Raycast(castingRayBottom, out var hitBottom);

      var leftBottomInWorldSpace = _camera.ViewportToWorldPoint(new Vector3(0, 0, hitBottom.distance));
      var rightTopInWorldSpace = _camera.ViewportToWorldPoint(new Vector3(1, 1, hitTop.distance));

      return new Rect {
          x = leftBottomInWorldSpace.x,
          y = leftBottomInWorldSpace.y,
          width = rightTopInWorldSpace.x - leftBottomInWorldSpace.x,
          height = rightTopInWorldSpace.y - leftBottomInWorldSpace.y
      };
    }
  }
}

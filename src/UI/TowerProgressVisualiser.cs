/*
 * Shows the player's progress through the tower as one toggle per stage plus a progression slider.
 * Awake caches the game manager, which OnEnable needs, since Unity runs Awake before the first
 * OnEnable. OnEnable sets each toggle from the session's stage unlock flags and restores its
 * image. Fade is then called from outside to animate a single stage.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Valdaro.Core;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI {
	public class TowerProgressVisualiser : FoxBase {
		[System.Serializable]
		public class StageToggleSetup {
			[JetBrains.Annotations.UsedImplicitly]
			[SerializeField, StageId]
			private string _stage;
			[JetBrains.Annotations.UsedImplicitly]
			[SerializeField]
			private Toggle _toggle;
			[JetBrains.Annotations.UsedImplicitly]
			[SerializeField]
			private GameObject _checkpointGO;

			public StageToggleSetup(Stage stage, Toggle toggle) {
				_stage = stage.Id;
				_toggle = toggle;
			}

			public string Stage => _stage;

			public Toggle Toggle => _toggle;

			public GameObject CheckpointGameObject => _checkpointGO;

			public override string ToString() {
				return $"{Stage}: {Toggle.isOn}";
			}
		}

		private IGameManager _gameManager;

		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField]
		private List<StageToggleSetup> _stageToggles;

		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField]
		private Slider _progressionSlider;

		public List<StageToggleSetup> StageToggles => _stageToggles;

		/// <summary>
		/// Looks up the first setup whose stage id matches. An unknown id, or a toggle that is
		/// already on, does nothing, so repeated calls do not replay the effect.
		/// </summary>
		public void Fade(string unlockedStageId, float duration, float delay) {
			var toggleSetup = _stageToggles.FirstOrDefault(setup => setup.Stage == unlockedStageId);
			if (toggleSetup != null && !toggleSetup.Toggle.isOn) {
				toggleSetup.Toggle.isOn = true;
				// The image fade-out and the particle burst both wait the same delay, so they
				// start together.
				GetComponentInChildrenOnly<Image>(toggleSetup.Toggle.transform)
					.DOFade(0, duration)
					.SetDelay(delay);
				Delay(delay, () => {
					toggleSetup.Toggle.GetComponentInChildren<ParticleSystem>()?.Play();
				});
			}
		}

		[JetBrains.Annotations.UsedImplicitly]
		private void OnEnable() {
			var session = _gameManager.Session;
			var visStageUnlocks = session.StageUnlockStatus;

			foreach (var toggle in _stageToggles) {
				if (visStageUnlocks.ContainsKey(toggle.Stage) && toggle.Toggle != null) {
					// The toggle's state is the inverse of the unlock flag. Stages missing from
					// the dictionary, or with no toggle assigned, keep whatever state they had.
					toggle.Toggle.isOn = !visStageUnlocks[toggle.Stage];
					var image = GetComponentInChildrenOnly<Image>(toggle.Toggle.transform);
					// A zero-duration fade sets full alpha at once, undoing any fade to 0 left by
					// an earlier Fade call.
					image?.DOFade(1f, 0);
				}
			}

			_progressionSlider.value = session.ProgressionInTower;
		}

		[JetBrains.Annotations.UsedImplicitly]
		private void Awake() {
			_gameManager = this.GetGameManager();
		}

		[JetBrains.Annotations.UsedImplicitly]
		private void Reset() {
			// Rebuilds the list by matching child toggle names to stage ids: case-insensitive
			// substring, first matching stage wins, and toggles with no match are skipped.
			_stageToggles = new List<StageToggleSetup>();
			var toggles = GetComponentsInChildren<Toggle>();
			foreach (var toggle in toggles) {
				var stage =
					ContentManager.Stages.FirstOrDefault(s => toggle.name.ToLower().Contains(s.Id.ToLower()));
				if (stage != null) {
					_stageToggles.Add(new StageToggleSetup(stage, toggle));
				}
			}
		}
	}
}

/*
 * Plays a timed cutscene, optionally from Awake: the fade overlay fades out over a third of a
 * second, the animator and cutscene audio start, and twenty seconds later the cutscene camera is
 * disabled, the callback runs and this object's scene is unloaded.
 */
using System;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CutsceneController : FoxBase
{
	[UsedImplicitly]
	[SerializeField]
	private bool _startCutsceneOnAwake;
	[UsedImplicitly]
	[SerializeField]
	private Image _fadeImage;
	[UsedImplicitly]
	[SerializeField]
	private Animator _mainAnimator;
	[UsedImplicitly]
	[SerializeField]
	private Camera _cutsceneCamera;

	#region Lifecycle

	private void Awake()
	{
		if (_startCutsceneOnAwake)
		{
			StartCutscene(null);
		}
	}

	#endregion

	public void StartCutscene(Action onCutsceneFinished)
	{
		_fadeImage.DOFade(0f, 0.333f);

		// setup camera and animator
		_cutsceneCamera.depth = 0;
		_mainAnimator.enabled = true;

		// audio!
		this.GetSoundManager()?.PlayClip("CutSceneFinal");
		this.GetSoundManager()?.PlayMusic("CutSceneFinal");

		// at the end of cutscene
		Delay(20f, () => {
			_cutsceneCamera.enabled = false;
			// The callback runs before the unload is requested, because the unload removes this
			// controller's own scene.
			onCutsceneFinished.SafeInvoke();

			// free memory related to scene
			SceneManager.UnloadSceneAsync(gameObject.scene);
		});
	}
}

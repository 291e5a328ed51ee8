/*
 * Runs the end-of-stage screen: Initialize wires the social page buttons and the menu button,
 * which quits the current game and navigates to SelectionPanel, and Show plays the heading sound.
 * Update lets Escape trigger the menu button.
 */
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
	public class EndPanel : ScreenBaseOverride
	{
		[UsedImplicitly]
		[SerializeField]
		private Button _instagramButton;
		[UsedImplicitly]
		[SerializeField]
		private Button _facebookButton;
		[UsedImplicitly]
		[SerializeField]
		private Button _playAgainButton;
		[UsedImplicitly]
		[SerializeField]
		private Button _menuButton;

		private ValdaroScreenManager _screenManager;
		
		protected override void Initialize()
		{
			base.Initialize();

			_instagramButton.SafeAddListenerWithTap(() => Application.OpenURL("http://instagram.com/samplegamepage"));
			_facebookButton.SafeAddListenerWithTap(() => Application.OpenURL("http://facebook.com/samplegamepage"));
			
			_menuButton.SafeAddListenerWithTap(() =>
			{
				this.GetGameManager().QuitCurrentGame();
				NavigateTo<SelectionPanel>();
			});

			_screenManager = this.GetScreenManager();
		}

		public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
		{ 
			base.Show(previousPanelResult, theme, isBackNav);

			this.GetSoundManager().PlayClip("StageCompletedHeadingAppear");
		}

		#region Unity events

		[UsedImplicitly]
		private void Update()
		{
			// Escape, which Unity also reports for the Android back button, only acts while the
			// screen manager's canvas is interactable and no popup is open, so it cannot fire
			// underneath a popup.
			if (Input.GetKeyDown(KeyCode.Escape) && _screenManager.CanvasGroup.interactable && !_screenManager.IsShowingAnyPopup())
			{
				_menuButton.onClick.Invoke();
			}
		}

		#endregion
	}
}

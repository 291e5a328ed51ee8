/*
 * Sets up a tutorial popup for one objective: it shows the localized headline, activates only that
 * objective's object and wires the back button.
 */
using System.Collections.Generic;
using Fox.Extensions;
using Fox.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Valdaro.UI {
    public class TutorialPopup : PopupBase {
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _headlineLabel;
        
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField]
        private List<GameObject> _objectiveGameObjects;

        public void Init(int objective, UnityAction cancelAction = null) {
            _headlineLabel.SetText(I2.Loc.LocalizationManager.GetTranslation($"Popups/TutorialStep{objective}Head"));
            
            foreach (var go in _objectiveGameObjects) {
                go.SetActive(false);
            }
            
            // The objective number is 1-based, so step 1 shows list element 0; a value of 0, or
            // one larger than the list count, makes the indexer throw.
            objective--;
            _objectiveGameObjects[objective].SetActive(true);

            // The back button hides the popup and also receives cancelAction, which may be null.
            BackButton.SafeAddListeners(() => Hide(true),cancelAction);
        }
    }
}

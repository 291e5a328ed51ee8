/*
 * A popup that explains a pickup, choosing its sprite and description text from the inspector
 * setups by matching the pickup's id.
 */
using System.Collections.Generic;
using System.Linq;
using Fox.Extensions;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class PickupPopup : Fox.UI.PopupBase
    {
        [UsedImplicitly][SerializeField] private List<PickupPopupSetup> _pickupPopups;
        [UsedImplicitly][SerializeField] private TMPro.TextMeshProUGUI _descriptionLabel;
        [UsedImplicitly][SerializeField] private Image _image;

        public void Init(IPickup pickup, UnityEngine.Events.UnityAction cancelAction = null)
        {
            // Each pickup passed in needs a setup with the same id. Without one, FirstOrDefault
            // gives null and the following lines throw.
            var popupDescription = _pickupPopups.FirstOrDefault(s => s.Pickup == pickup.Id);
            _image.sprite = popupDescription.Sprite;
            _descriptionLabel.text = popupDescription.PopupDescriptionKey;
            // The back button hides the popup and then runs cancelAction.
            BackButton.SafeAddListeners(() => Hide(false), cancelAction);
        }

        /// <summary>
        /// An inspector entry pairing a pickup id with its description and sprite.
        /// </summary>
        [System.Serializable]
        private class PickupPopupSetup
        {
            [PickupId][UsedImplicitly][SerializeField] private string _pickup;
            [UsedImplicitly][SerializeField] private LocalizedString _popUpDescriptionKey;
            [UsedImplicitly][SerializeField] private Sprite _sprite;
            public Sprite Sprite => _sprite;

            public string Pickup => _pickup;

            public LocalizedString PopupDescriptionKey => _popUpDescriptionKey;
        }
    }
}

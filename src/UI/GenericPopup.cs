/*
 * Fills a reusable two-button popup with headline, body text and button labels. Each button hides
 * the popup and can also run an action the caller supplies.
 */
using Fox.Extensions;
using Fox.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Valdaro.UI
{
    public class GenericPopup : PopupBase
    {
        [SerializeField] private TextMeshProUGUI _headlineLabel;
        [SerializeField] private TextMeshProUGUI _infoTextLabel;

        [SerializeField] private TextMeshProUGUI _closeLabel;
        [SerializeField] private TextMeshProUGUI _submitLabel;

        public void Init(string headline, string infotext, string submitText, string cancelText, UnityAction submitAction = null, UnityAction cancelAction = null)
        {
            BackButton.SafeAddListeners(() => Hide(true),
                cancelAction);

            SubmitButton.SafeAddListeners(() => Hide(false),
                submitAction);

            // A null or empty label hides that button. The back button hides with true and runs
            // cancelAction; the submit button hides with false and runs submitAction.
            var hasSubmitButton = !string.IsNullOrEmpty(submitText);
            var hasCancelButton = !string.IsNullOrEmpty(cancelText);

            _headlineLabel.text = headline;
            _infoTextLabel.text = infotext;

            _submitLabel.text = submitText;
            _closeLabel.text = cancelText;

            SubmitButton.gameObject.SetActive(hasSubmitButton);
            BackButton.gameObject.SetActive(hasCancelButton);
        }
    }
}

/*
 * Switches the localization language when its toggle is turned on. The language name is taken from
 * the name of the label's parent object.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI {
    public class UILanguage : MonoBehaviour {
        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField]
        private Toggle _toggle;

        [JetBrains.Annotations.UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _languageLabel;

        public Toggle Toggle => _toggle;
        public TextMeshProUGUI LanguageLabel => _languageLabel;

        private void Start()
        {
            // The listener ignores the value it is passed and reads the toggle itself, so turning
            // the toggle off changes nothing.
            _toggle.onValueChanged.AddListener(a=>ToggleValueChanged(_toggle));
        }

        private void ToggleValueChanged(Toggle toggle)
        {
            if (toggle.isOn)
            {
                LocalizationManager.CurrentLanguage = _languageLabel.transform.parent.name;
                
            }
        }
    }
}

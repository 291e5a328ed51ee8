/*
 * Builds one toggle per localization language in a shared toggle group, listed alphabetically by
 * each language's translated name. The English key is stored as the instance's object name. Show
 * then switches on the toggle whose name matches the current language.
 */
using System.Collections.Generic;
using System.Linq;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class LanguageSelectionPopup : PopupBase
    {
        [UsedImplicitly]
        [SerializeField]
        private GameObject _languageSelectionPrefab;

        [UsedImplicitly]
        [SerializeField]
        private Transform _languageSelectionParent;

        [UsedImplicitly]
        [SerializeField]
        private ToggleGroup _toggleGroup;

        private List<UILanguage> UILanguages;

        protected override void Initialize()
        {
            base.Initialize();
            UILanguages = new List<UILanguage>();

            // Maps each language key to its display text; Add throws if a language key appears
            // twice.
            Dictionary<string, string> languages = new Dictionary<string, string>();

            foreach (string language in LocalizationManager.GetAllLanguages())
            {
                languages.Add(language, LocalizationManager.GetTranslation("Languages/" + language));
            }
            
            var sortedLanguages = languages.OrderBy(l => l.Value).Select(l => new {English = l.Key, Native = l.Value});

            foreach (var pair in sortedLanguages)
            {
                GameObject go = Instantiate(_languageSelectionPrefab);
                go.transform.SetParent(_languageSelectionParent, false);
                // Show matches the object name against CurrentLanguage, so the English key must
                // stay the name.
                go.name = pair.English;
                UILanguage setup = go.GetComponent<UILanguage>();
                setup.LanguageLabel.SetText(pair.Native);
                // Sharing the group lets only one language toggle be on at a time.
                setup.Toggle.group = _toggleGroup;
                UILanguages.Add(setup);
            }
        }

        public override void Show(IPanelSubmitResult result, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(result, theme, isBackNav);
            foreach (UILanguage uiLanguage in UILanguages)
            {
                // There is no break, so every entry whose name matches is switched on.
                if (uiLanguage.name != LocalizationManager.CurrentLanguage) continue;
                uiLanguage.Toggle.isOn = true;
            }
        }
    }
}

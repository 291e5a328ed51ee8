using UnityEngine;
using UnityEngine.UI;

namespace Fox.UI
{
    /// <summary>
    /// A popup shown above the screens by the ScreenManager; the game wires its two buttons.
    /// </summary>
    public abstract class PopupBase : UIBase
    {
        [SerializeField] private Button _backButton;
        [SerializeField] private Button _submitButton;

        public Button BackButton => _backButton;

        public Button SubmitButton => _submitButton;
    }
}

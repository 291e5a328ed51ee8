/*
 * Popup whose back button hides it and also runs an optional cancel action; ProgressPanel passes
 * one that restarts its hide timer.
 */
using Fox.UI;
using Fox.Extensions;
using UnityEngine.Events;
using TMPro;

namespace Valdaro.UI
{
    public class SaveCheckpointInfoPopup : PopupBase
    {
        public void Init(UnityAction cancelAction = null)
        {
            BackButton.SafeAddListeners(() =>
            {
                Hide(true);
            },
            cancelAction
            );
        }
    }
}

/*
 * Shows a passenger bio popup with one portrait and matching localized info text, picked from a
 * variation id and, for single-unit passengers, a color id. Init first turns off all six portraits
 * and then enables the one that matches. An unknown variation, or a single-unit variation with no
 * color, closes the popup and invokes cancelAction instead of showing anything. The back button is
 * wired only when a portrait was chosen.
 */
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Valdaro.UI {
    public class BioPopup : PopupBase {
        [UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _infoTextLabel = default;
        
        [UsedImplicitly]
        [SerializeField] private Image _bluePassengerImage = default;
        
        [UsedImplicitly]
        [SerializeField] private Image _greenPassengerImage = default;
        
        [UsedImplicitly]
        [SerializeField] private Image _orangePassengerImage = default;
        
        [UsedImplicitly]
        [SerializeField] private Image _yellowCarPassengerImage = default;
        
        [UsedImplicitly]
        [SerializeField] private Image _yellowForkliftPassengerImage = default;
        
        [UsedImplicitly]
        [SerializeField] private Image _purplePassengerImage = default;

        public void Init (string variationId, string colorId, UnityAction cancelAction) {
            
            // Every portrait is switched off first so that one left on by an earlier Init call
            // never shows beside the new one.
            _bluePassengerImage.gameObject.SetActive( false);
            _greenPassengerImage.gameObject.SetActive( false);
            _orangePassengerImage.gameObject.SetActive( false);
            _yellowCarPassengerImage.gameObject.SetActive( false);
            _yellowForkliftPassengerImage.gameObject.SetActive( false);
            _purplePassengerImage.gameObject.SetActive( false);
            
            switch( variationId) {
                case "DoubleUnitDefault": {
                    _orangePassengerImage.gameObject.SetActive( true);
                    _infoTextLabel.text = ScriptLocalization.Popups.BioOrangeInfo;
                    break;
                }

                case "TripleUnitCar": {
                    _yellowCarPassengerImage.gameObject.SetActive( true);
                    _infoTextLabel.text = ScriptLocalization.Popups.BioYellowCarInfo;
                    break;
                }
                
                case "TripleUnitForklift": {
                    _yellowForkliftPassengerImage.gameObject.SetActive( true);
                    _infoTextLabel.text = ScriptLocalization.Popups.BioYellowForkliftInfo;
                    break;
                }
                
                case "ConfusedDefault": {
                    _purplePassengerImage.gameObject.SetActive( true);
                    _infoTextLabel.text = ScriptLocalization.Popups.BioPurpleInfo;
                    break;
                }
                
                case "SingleUnitDefault": {

                    // A single-unit variation needs a color. With a null or empty colorId, the
                    // popup hides, runs cancelAction if one was given, and returns before the back
                    // button is wired.
                    if( string.IsNullOrEmpty( colorId)) {
                        Hide( false);
                        cancelAction?.Invoke();
                        return;
                    }
                    
                    // Only "Blue" has its own portrait. Any other non-empty color, for example
                    // "Red", falls through to the green portrait and text.
                    switch( colorId) {
                        
                        case "Blue" : {
                            _bluePassengerImage.gameObject.SetActive( true);
                            _infoTextLabel.text = ScriptLocalization.Popups.BioBlueInfo;
                            break;
                        }
                        
                        default : {
                            _greenPassengerImage.gameObject.SetActive( true);
                            _infoTextLabel.text = ScriptLocalization.Popups.BioGreenInfo;
                            break;
                        }
                    }

                    break;
                }
                
                // An unrecognised variationId takes the same exit as a missing color: hide,
                // cancel, return.
                default : {
                    Hide( false);
                    cancelAction?.Invoke();
                    return;
                }
            }
            
            // Both early returns skip this line, so a cancelled popup never gets back-button
            // listeners.
            BackButton.SafeAddListeners( () => Hide( false), cancelAction);
        }
    }
}

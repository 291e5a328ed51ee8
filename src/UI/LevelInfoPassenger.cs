/*
 * Exposes, through read-only properties, the serialized image, transform, count label, layout
 * element and passenger setup list of one passenger entry in a level info view. It has no
 * behaviour of its own.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class LevelInfoPassenger : MonoBehaviour
    {
        [SerializeField] private Image _image;
        [SerializeField] private Transform _transform;
        [SerializeField] private TextMeshProUGUI _countLabel;
        [SerializeField] private LayoutElement _layout;
        [SerializeField] private List<UIPassengerSetup> _passengerSetups;

        #region Properties

        public Image Image => _image;
        public Transform Transform => _transform;
        public TextMeshProUGUI CountLabel => _countLabel;
        public LayoutElement Layout => _layout;
        public List<UIPassengerSetup> PassengerSetups => _passengerSetups;

        #endregion
    }
}

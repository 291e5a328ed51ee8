/*
 * Holds the inspector-assigned parts of one passenger UI entry: toggle and type images, offset,
 * layout element and count label. It also holds a type, a profile and a count that can be replaced
 * at runtime, plus a list of setups that pair a passenger type id with a size.
 */
using System.Collections.Generic;
using Valdaro.Core;
using TMPro;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class UIPassenger : MonoBehaviour
    {
        /// <summary>
        /// Both fields below can be set in the inspector or replaced later through Type and
        /// Profile.
        /// </summary>
        [SerializeField] 
        private IPassengerType _type;
        
        [SerializeField] 
        private IPassengerProfile _profile;

        [SerializeField] 
        private Image _toggleImage;

        [SerializeField] 
        private Image _typeImage;

        [SerializeField] 
        private RectTransform _offset;
        
        [SerializeField] 
        private LayoutElement _layout;

        [SerializeField] 
        private TextMeshProUGUI _countLabel;

        /// <summary>
        /// Filled in the inspector; nothing here looks entries up or checks for duplicate type ids.
        /// </summary>
        [SerializeField, UsedImplicitly] 
        private List<UIPassengerSetup> _passengerSetups;

        /// <summary>
        /// Runtime-only and not serialized; setting it does not update CountLabel.
        /// </summary>
        public int Count { get; set; }

        public IPassengerType Type
        {
            get => _type;
            set => _type = value;
        }

        public IPassengerProfile Profile
        {
            get => _profile;
            set => _profile = value;
        }

        public Image ToggleImage => _toggleImage;

        public RectTransform Offset => _offset;

        public Image TypeImage => _typeImage;

        public TextMeshProUGUI CountLabel => _countLabel;

        public LayoutElement Layout => _layout;

        public List<UIPassengerSetup> PassengerSetups => _passengerSetups;
    }

    /// <summary>
    /// Serializable so Unity can edit a list of these inline in the inspector.
    /// </summary>
    [System.Serializable]
    public class UIPassengerSetup
    {
        [SerializeField, PassengerTypeId, UsedImplicitly]
        private string _type;

        [SerializeField, UsedImplicitly]
        private float _size;

        public string Type => _type;
        public float Size => _size;
    }
}

/*
 * Holds the lift selector screen's Inspector-assigned references and settings, exposing each
 * through a read-only property. These include the upgrade buttons, the name, description and price
 * labels, the slot prefabs and their parents, the layout rects, the logo animation and the canvas
 * groups. Init records the starting anchored X of the capacity and speed group rects once. Callers
 * can then read those starting positions through InitialCapacityGroupPosX and
 * InitialSpeedGroupPosX even after the rects have moved.
 */
#region

using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

#endregion

namespace Valdaro.UI
{
    /// <summary>
    /// Marked Serializable so that Unity stores these private SerializeField values and lets them
    /// be edited when this class is a field of a component.
    /// </summary>
    [Serializable]
    public class LiftSelectorConfiguration
    {
        /// <summary>
        /// UsedImplicitly tells JetBrains code analysis that these fields are assigned by Unity
        /// serialization rather than by code, so they are not reported as never assigned.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private Button _upgradeCapacityButton = null;

        [UsedImplicitly]
        [SerializeField]
        private Button _upgradeSpeedButton = null;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _nameLabel = null;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _descLabel = null;

        [UsedImplicitly]
        [SerializeField]
        private CanvasGroup _liftInfoLabelsCanvasGroup = null;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _unavailableInfoLabel;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _speedSlot = null;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _capacitySlot = null;

        [UsedImplicitly]
        [SerializeField]
        private Transform _speedSlotParent = null;

        [UsedImplicitly]
        [SerializeField]
        private Transform _capactiySlotParent = null;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _liftPriceLabel = null;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _noInternetGO = null;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _playButton = null;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _buyButton = null;

        [UsedImplicitly]
        [SerializeField]
        private RectTransform _capacityGroupRect = null;

        [UsedImplicitly]
        [SerializeField]
        private RectTransform _speedGroupRect = null;

        [UsedImplicitly]
        [SerializeField]
        private RectTransform _playButtonRect = null;

        [UsedImplicitly]
        [SerializeField]
        private RectTransform _buyButtonRect = null;

        [UsedImplicitly]
        [SerializeField]
        private RectTransform _topBGRect = null;

        [UsedImplicitly]
        [SerializeField]
        private RectTransform _bottomButtonsRect = null;

        [UsedImplicitly]
        [SerializeField]
        private UnityEngine.Animation _logoAnimation = null;

        [UsedImplicitly]
        [SerializeField]
        private CanvasGroup _coinTallyCanvasGroup = null;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _newLiftRevealFX;

        /// <summary>
        /// These are nullable so that null can mean "not yet captured". Init sets both of them
        /// together on its first call.
        /// </summary>
        private float? _initialCapacityGroupPosX = null;
        private float? _initialSpeedGroupPosX = null;

        private List<UIAttributeSlot> _speedSlots;
        private List<UIAttributeSlot> _capacitySlots;

        /// <summary>
        /// The 0.5 and 2 here are only the defaults for a newly created instance, and values saved
        /// in the Inspector replace them. This class only exposes them and does not apply them.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private float _yPosition = 0.5f;

        [UsedImplicitly]
        [SerializeField]
        private float _spacing = 2;

        public TextMeshProUGUI NameLabel => _nameLabel;

        public TextMeshProUGUI UnavailableInfoLabel => _unavailableInfoLabel;

        public TextMeshProUGUI DescLabel => _descLabel;

        public CanvasGroup LiftInfoLabelsCanvasGroup => _liftInfoLabelsCanvasGroup;

        public Button UpgradeSpeedButton => _upgradeSpeedButton;

        public Button UpgradeCapacityButton => _upgradeCapacityButton;

        public float Spacing => _spacing;

        public float YPosition => _yPosition;

        public GameObject BuyButton => _buyButton;

        public GameObject PlayButton => _playButton;

        public TextMeshProUGUI LiftPriceLabel => _liftPriceLabel;

        public GameObject NoInternetGO => _noInternetGO;

        public RectTransform CapacityGroupRect => _capacityGroupRect;

        public RectTransform SpeedGroupRect => _speedGroupRect;

        public RectTransform PlayButtonRect => _playButtonRect;

        public RectTransform BuyButtonRect => _buyButtonRect;

        public RectTransform TopBGRect => _topBGRect;

        public RectTransform BottomButtonsRect => _bottomButtonsRect;

        public UnityEngine.Animation LogoAnimation => _logoAnimation;

        public CanvasGroup CoinTallyCanvasGroup => _coinTallyCanvasGroup;

        public GameObject SpeedSlot => _speedSlot;

        public GameObject CapacitySlot => _capacitySlot;

        /// <summary>
        /// Returns the serialized _capactiySlotParent field, so a rename would need to keep the
        /// Inspector assignment.
        /// </summary>
        public Transform CapacitySlotParent => _capactiySlotParent;

        public Transform SpeedSlotParent => _speedSlotParent;

        /// <summary>
        /// Returns null until Init has run.
        /// </summary>
        public float? InitialCapacityGroupPosX => _initialCapacityGroupPosX;

        public float? InitialSpeedGroupPosX => _initialSpeedGroupPosX;

        public GameObject NewLiftRevealFX => _newLiftRevealFX;


        /// <summary>
        /// Init can be called any number of times, but only the first call records values. For
        /// example, if the capacity group sits at x = 120 on the first call and later moves to 300,
        /// a second call still leaves 120. Both rects must be assigned, since reading
        /// anchoredPosition through an unassigned reference throws.
        /// </summary>
        public void Init()
        {
            // Only the capacity value is checked because both values are written in the same
            // block, so either both are set or neither is.
            if (_initialCapacityGroupPosX == null)
            {
                _initialCapacityGroupPosX = CapacityGroupRect.anchoredPosition.x;
                _initialSpeedGroupPosX = SpeedGroupRect.anchoredPosition.x;
            }
        }
    }
}

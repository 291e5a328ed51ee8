// Stand-in for the Unity engine: the UI controls (Selectable, Button, Toggle, ToggleGroup, Slider). Their
// events are real UnityEvents: a click (OnPointerClick, or onClick.Invoke) runs the listeners; a value
// change raises onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct SpriteState
    {
        public Sprite pressedSprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private Image _image;

        public bool interactable = true;
        public SpriteState spriteState;

        /// <summary>The target graphic; when unset, the Image on the same object (as the editor assigns it).</summary>
        public Image image
        {
            get => _image != null ? _image : GetComponent<Image>();
            set => _image = value;
        }

        /// <summary>Interactable, and no enabled CanvasGroup above it forbids it.</summary>
        public bool IsInteractable()
        {
            if (!interactable)
            {
                return false;
            }
            // Every enabled CanvasGroup up to the root counts. Nothing here can stop the walk as
            // Unity's CanvasGroup setting ignoreParentGroups does.
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => _onClick;

        /// <summary>
        /// eventData is ignored, so a click with any pointer button fires onClick, while Unity's
        /// Button reacts only to the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                _onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool _isOn;
        [SerializeField] private ToggleGroup _group;
        [SerializeField] private ToggleEvent _onValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged => _onValueChanged;

        public bool isOn
        {
            get => _isOn;
            set => Set(value, true);
        }

        public ToggleGroup group
        {
            get => _group;
            set => SetToggleGroup(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool sendCallback)
        {
            if (_isOn == value)
            {
                return;
            }
            _isOn = value;
            // In a group, turning on switches the others off; the last one on stays on unless the group allows none.
            if (_group != null && IsActive() && (_isOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff)))
            {
                _isOn = true;
                _group.NotifyToggleOn(this, sendCallback);
            }
            if (sendCallback)
            {
                _onValueChanged.Invoke(_isOn);
            }
        }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            _group?.UnregisterToggle(this);
            if (setMemberValue)
            {
                _group = newGroup;
            }
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
                if (_isOn)
                {
                    newGroup.NotifyToggleOn(this);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(_group, false);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        /// <summary>
        /// As with Button, the pointer button is not checked, while Unity's Toggle flips only on a
        /// left click.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff;

        public void RegisterToggle(Toggle toggle)
        {
            if (!_toggles.Contains(toggle))
            {
                _toggles.Add(toggle);
            }
        }

        public void UnregisterToggle(Toggle toggle) => _toggles.Remove(toggle);

        public bool AnyTogglesOn() => _toggles.Exists(t => t.isOn);

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var other in _toggles.ToArray())
            {
                if (other == toggle)
                {
                    continue;
                }
                if (sendCallback)
                {
                    other.isOn = false;
                }
                else
                {
                    other.SetIsOnWithoutNotify(false);
                }
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float _value;
        [SerializeField] private SliderEvent _onValueChanged = new SliderEvent();

        /// <summary>
        /// These are plain fields: changing minValue or maxValue does not re-clamp the stored
        /// value, as Unity's Slider does, and there is no wholeNumbers rounding.
        /// </summary>
        public float minValue;
        public float maxValue = 1f;

        public SliderEvent onValueChanged => _onValueChanged;

        /// <summary>Clamped to minValue..maxValue; a change raises onValueChanged.</summary>
        public float value
        {
            get => _value;
            set
            {
                var clamped = Mathf.Clamp(value, minValue, maxValue);
                if (_value == clamped)
                {
                    return;
                }
                _value = clamped;
                _onValueChanged.Invoke(clamped);
            }
        }
    }
}

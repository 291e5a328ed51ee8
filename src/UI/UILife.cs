/*
 * Holds one heart icon's fill image, consumed flag and pickup target. It registers itself with
 * TrailManager in Awake and deregisters in OnDestroy, so TrailManager knows about it only while
 * the object exists.
 */
using Valdaro.Gameplay;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class UILife : MonoBehaviour
    {
        [SerializeField, UsedImplicitly]
        private Image _fillImage;
        
        [SerializeField, UsedImplicitly] 
        private bool _consumed;
        
        public Transform PickupTarget => _pickupTarget;
        
        [SerializeField, UsedImplicitly] 
        private Transform _pickupTarget;

        private void Awake()
        {
            TrailManager.RegisterHeartTallyIcon(this);
        }

        private void OnDestroy()
        {
            // Undoes the Awake registration when the icon is destroyed.
            TrailManager.DeregisterHeartTallyIcon(this);
        }

        public Image FillImage => _fillImage;
        public bool Consumed {
            get => _consumed;
            set => _consumed = value;
        }
    }
}

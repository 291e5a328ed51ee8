namespace Valdaro.Gameplay
{
    using System;
    using System.Collections;
    using Fox;
    using Fox.Extensions;
    using JetBrains.Annotations;
    using Valdaro.Core;
    using Valdaro.Services;
    using UnityEngine;

    /// <summary>
    /// Generic pickup class to be used for pickup items
    /// </summary>
    public class GenericPickupItem<TPickupType, TPickupEventDataType> : FoxBase
        where TPickupType : IPickupBase
        where TPickupEventDataType : IPickupEventData, new()
    {
        [UsedImplicitly, SerializeField]
        protected Renderer _renderer;

        TPickupType _pickup;
        IGameManager _gameManager;
        IStageSession _session;
        /// <summary>
        /// Measured in session game time, so pauses do not advance expiry.
        /// </summary>
        float _expiresAt;
        bool _isDestroyed;
        bool _triggered;
        
        public TPickupType Pickup => _pickup;

        /// <summary>
        /// Remaining seconds for expiry
        /// </summary>
        public float RemainingTime => _expiresAt - _session.ElapsedTime;

        /// <summary>
        /// Event for when pickup is collected
        /// </summary>
        public event Action<TPickupType, TPickupEventDataType> PickupCollected;

        /// <summary>
        /// Event for when pickup expires
        /// </summary>
        public event Action<TPickupType> PickupExpired;

        /// <summary>
        /// Mark the item as expried, trigger event and destroy object
        /// </summary>
        public void Expire()
        {
            PickupExpired.SafeInvoke(_pickup);
            this.DestroyObject();
        }

        void SessionUpdate(IStageSession session, float deltaTime)
        {
            this.VisualUpdate(session, deltaTime);
            // The visual update runs even after triggering, until the object is destroyed.
            if (_triggered)
            {
                return;
            }
            // Collection happens only on bounds overlap between the renderer and the lift.
            if (!_renderer.bounds.Intersects(session.Lift.Bounds))
            {
                return;
            }
            Trigger();
        }

        void Trigger()
        {
            // Guards against a second collection if triggered from another path in the same frame.
            if (_triggered)
            {
                return;
            }
            _triggered = true;
            this.Consume(new TPickupEventDataType());
        }

        /// <summary>
        /// Method called every frame for updating the visuals of a pickup
        /// </summary>
        protected virtual void VisualUpdate(IStageSession session, float deltaTime)
        {
        }

        /// <summary>
        /// Consume the pickup fire event to notify other systems and destroy itself
        /// </summary>
        protected virtual void Consume(TPickupEventDataType eventData)
        {
            this.RaiseCollectedEvent(eventData);
            DestroyObject();
        }

        protected void UnsuscribeFromUpdate()
        {
            _gameManager.SessionUpdate -= SessionUpdate;
        }

        /// <summary>
        /// Idempotent; the first call unsubscribes so no further session updates reach a dying
        /// object.
        /// </summary>
        protected void DestroyObject()
        {
            if (_isDestroyed)
            {
                return;
            }

            _isDestroyed = true;
            this.UnsuscribeFromUpdate();
            //We have to wait for other items in the Pop event
            Destroy(this.gameObject, 0.03f);
        }

        /// <summary>
        /// Setup the pickup
        /// </summary>
        public virtual void Setup(TPickupType pickup)
        {
            _gameManager = this.GetGameManager();
            _gameManager.SessionUpdate += SessionUpdate;
            _session = _gameManager.StageSession;
            // A zero or negative expiry starts no timer, so the item lives until collected or
            // expired by a caller.
            _expiresAt = _session.ElapsedTime + pickup.ExpiryInSeconds;

            _pickup = pickup;
            if (pickup.ExpiryInSeconds > 0)
            {
                // The wait uses whole seconds from ExpiryInSeconds.
                this.StartCoroutine<int>(this.ExpireAsync, _pickup.ExpiryInSeconds);
            }
        }

        IEnumerator ExpireAsync(int expiry)
        {
            yield return new WaitForGameSeconds(_gameManager.StageSession, expiry);

            // A collected item (such as a gift waiting for its reveal) no longer expires.
            if (!_triggered)
                this.Expire();
        }

        protected virtual void OnCollected(TPickupType pickup, TPickupEventDataType eventData)
        {
        }

        protected void RaiseCollectedEvent(TPickupEventDataType eventData)
        {
            // The subclass hook runs before external listeners.
            OnCollected(_pickup, eventData);
            PickupCollected.SafeInvoke(_pickup, eventData);
        }

        [UsedImplicitly]
        protected virtual void OnDestroy()
        {
            // Null when Setup never ran; unsubscribing again after DestroyObject is harmless.
            if (_gameManager != null)
            {
                _gameManager.SessionUpdate -= SessionUpdate;
            }
        }
    }
}

/*
 * Records a prompt due at a trigger value and the player's answer; Unity and Json.NET both
 * serialize only the three private fields, so saved JSON restores them exactly. Writing Response
 * is what marks it consumed.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Fox.Helpers
{
    /// <summary>
    /// A prompt due when a counter (session count, floor...) reaches TriggerValue; setting the
    /// player's Response consumes it.
    /// </summary>
    [Serializable]
    public class QueuedNotification
    {
        [SerializeField, JsonProperty] private int _triggerValue;
        [SerializeField, JsonProperty] private bool _hasBeenConsumed;
        [SerializeField, JsonProperty] private bool _response;

        [JsonIgnore]
        public int TriggerValue => _triggerValue;

        [JsonIgnore]
        public bool HasBeenConsumed => _hasBeenConsumed;

        [JsonIgnore]
        public bool Response
        {
            get => _response;
            set
            {
                _response = value;
                // Any write consumes it, even false, so a collection's open-notification lookup
                // stops returning it.
                _hasBeenConsumed = true;
            }
        }

        public override string ToString()
        {
            // For example, trigger 5 still unanswered gives "5: open".
            return HasBeenConsumed ? $"{TriggerValue}: answered {Response}" : $"{TriggerValue}: open";
        }
    }
}

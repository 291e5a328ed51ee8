using System;
using Valdaro.Core;
using Newtonsoft.Json;

namespace Valdaro.User
{
    /// <summary>
    /// Information about gifts that users received in the past.
    /// </summary>
    public class ReceivedGift
    {
        private Gift _actualGift;

        /// <summary>
        /// Parameterless constructor lets the JSON deserializer build the object and fill the
        /// private setters.
        /// </summary>
        public ReceivedGift()
        {
            // empty. deserializer
        }

        public ReceivedGift(IGift gift)
        {
            // Stored in UTC so comparisons do not depend on the device time zone.
            ReceivedAt = DateTime.UtcNow;
            GiftId = gift.Id;
        }

        /// <summary>
        /// When user received the gift.
        /// </summary>
        [JsonProperty]
        public DateTime ReceivedAt { get; private set; }

        /// <summary>
        /// When user confirmed a gift. 
        /// </summary>
        [JsonProperty]
        public DateTime? ConfirmedAt { get; private set; }

        /// <summary>
        /// Original id of a gift.
        /// </summary>
        [JsonProperty]
        public string GiftId { get; private set; }

        /// <summary>
        /// Confirmation state comes only from ConfirmedAt being set.
        /// </summary>
        public bool IsConfirmed
        {
            get { return ConfirmedAt.HasValue; }
        }

        /// <summary>
        /// Actual gift.
        /// </summary>
        [JsonIgnore]
        public Gift Gift
        {
            // Resolved lazily by GiftId and cached; a null result is looked up again on each
            // access.
            get { return _actualGift ?? (_actualGift = ContentManager.Gifts.GetItemById(GiftId)); }
        }

        /// <summary>
        /// Marks gift as confirmed.
        /// </summary>
        public void Confirm()
        {
            // A second call replaces the earlier confirmation time.
            ConfirmedAt = DateTime.UtcNow;
        }
    }
}

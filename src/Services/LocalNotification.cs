/*
 * Describes one scheduled local notification: its id, type, repeat interval, when it was created
 * and the UTC time it is due to be sent.
 */
using System;
using Valdaro.Core;
using Newtonsoft.Json;

namespace Valdaro.Services
{
  [Serializable]
  public class LocalNotification
  {
    public LocalNotification(string notifcationId, string notificationType, TimeSpan delay, NotificationRepeatInterval interval)
    {
      Id = notifcationId;
      Type = notificationType;
      // SentAt is creation time plus the delay, so a 90-second delay created at 12:00:00 UTC gives
      // 12:01:30 UTC; CreatedAt reads the clock separately.
      SentAt = DateTime.UtcNow + delay;
      CreatedAt = DateTime.UtcNow;
      Interval = interval;
    }
    
    public DateTime CreatedAt { get; set; }
    
    /// <summary>
    /// JsonProperty lets Json.NET set these private setters when deserializing.
    /// </summary>
    [JsonProperty]
    public string Id { get; private set; }
    
    [JsonProperty]
    public string Type { get; private set; }
    
    [JsonProperty]
    public DateTime SentAt { get; private set; }
    
    [JsonProperty]
    public NotificationRepeatInterval Interval { get; private set; }
  }
}

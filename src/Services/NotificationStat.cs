/*
 * Counts how often a notification was sent and opened, with the open rate derived from them.
 */
using System;
using Newtonsoft.Json;

namespace Valdaro.Services
{
  [Serializable]
  public class NotificationStat
  {
    public NotificationStat()
    {
    }

    public int TimesSent { get; set; }
    
    public int TimesOpened { get; set; }

    /// <summary>
    /// Float division: with TimesSent at zero this yields NaN or Infinity instead of throwing.
    /// </summary>
    [JsonIgnore]
    public float ClickPercent => (float) TimesOpened / TimesSent;
  }
}

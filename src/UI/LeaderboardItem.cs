/*
 * Shows one leaderboard entry in a list row. The list base calls RefreshContent with a row index,
 * which passes the bound DataItem to SetupItem. SetupItem cleans the name, formats the score and
 * shows the placement. Hide deactivates the row, and only SetupItem with a non-negative placement
 * reactivates it.
 */
using System;
using Fox.UI;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Valdaro.UI {
  public class LeaderboardItem : UIListItem<ILeaderboardEntry> {
        [UsedImplicitly, SerializeField] private TextMeshProUGUI _nameLabel = default;
        [UsedImplicitly, SerializeField] private TextMeshProUGUI _timeLabel = default;
        /// <summary>
        /// Keeps values saved under the old field name "_floorLabel".
        /// </summary>
        [UsedImplicitly, SerializeField, FormerlySerializedAs("_floorLabel")] private TextMeshProUGUI _scoreLabel = default;
        [UsedImplicitly, SerializeField] private TextMeshProUGUI _placementLabel = default;
        [UsedImplicitly, SerializeField] private Image _placementImage = default;
        [UsedImplicitly, SerializeField] private Sprite[] _placementSprites = default;

        public override void RefreshContent(int itemIndex) {
            base.RefreshContent(itemIndex);
            SetupItem(DataItem);
        }

      public void SetupItem(ILeaderboardEntry entry) {
        const char lrm = '\u200E';
        const char rlm = '\u200F';
        const char pdf = '\u202C';
        const char lre = '\u202A';
        // Strips directional control marks and the curly quotes, plus an LRM-and-quote pair, so
        // only the visible name remains.
        var name = entry.Name
          .Replace("\u200E“", string.Empty).Replace("”", string.Empty)
          .Replace(lrm.ToString(), string.Empty)
          .Replace(rlm.ToString(), string.Empty)
          .Replace(pdf.ToString(), string.Empty)
          .Replace(lre.ToString(), string.Empty);
        name = name.Trim();
        _nameLabel.text = name;
        // "N0" adds group separators with no decimals, so 12345 becomes "12,345" in en-US.
        _scoreLabel.text = entry.Score.ToString("N0");

        // A negative placement leaves the placement label, image and active state as they were.
        if (entry.Placement >= 0) {
          _placementLabel.text = entry.Placement.ToString();
          // Out-of-range placements fall back to the first sprite, so with 4 sprites, placement 7
          // uses index 0.
          _placementImage.sprite = _placementSprites.Length > entry.Placement ? _placementSprites[entry.Placement] : _placementSprites[0];
          gameObject.SetActive(true);
        }
      }

      private bool IsOdd(int value) {
      return value % 2 != 0;
    }

      public void Hide() => gameObject.SetActive(false);
  }
}

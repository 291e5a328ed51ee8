/*
 * Shows a friend's profile picture and first name: Init gets the Facebook service, hands it the
 * head image to fill in for that user id, and sets the label from the friend record.
 */
using Fox;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.Visuals
{
  public class FriendVisualizer : FoxBase
  {
    [UsedImplicitly]
    [SerializeField]
    Image _headImage;

    [UsedImplicitly]
    [SerializeField]
    TextMeshProUGUI _userNameLabel;

    IFacebookService _facebook;

    [UsedImplicitly]
    public void Init(string userId)
    {
      _facebook = this.GetFacebookService();
      _facebook.WaitForProfileImage(userId, _headImage);
      _userNameLabel.text = _facebook.GetFriendById(userId).FirstName;
    }
  }
}

// Stand-in for the iOS haptic feedback plug-in: supported on iPhone; every Trigger call is recorded
// in Triggered (the taps the player would feel on a supporting device).
using System.Collections.Generic;
using UnityEngine;

public class iOSHapticFeedback : MonoBehaviour
{
    public enum iOSFeedbackType
    {
        selectionChange,
        impactMedium,
        Rigid
    }

    private static iOSHapticFeedback _instance;

    public static readonly List<iOSFeedbackType> Triggered = new List<iOSFeedbackType>();

    public static iOSHapticFeedback Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<iOSHapticFeedback>();
            }

            if (_instance == null)
            {
                _instance = new GameObject("iOSHapticFeedback").AddComponent<iOSHapticFeedback>();
            }

            return _instance;
        }
    }

    public bool IsSupported()
    {
        return Application.platform == RuntimePlatform.IPhonePlayer;
    }

    public void Trigger(iOSFeedbackType feedbackType)
    {
        Triggered.Add(feedbackType);
    }
}

/*
 * Scales the UI drag threshold by screen DPI over 160, never below default.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragThresholdUtil : MonoBehaviour 
{
	void Start() 
	{
		int defaultThreshold = EventSystem.current.pixelDragThreshold;
		EventSystem.current.pixelDragThreshold = Mathf.Max(defaultThreshold, (int)((defaultThreshold * Screen.dpi) / 160));
	}
}

/*
 * Keeps a layout element's minimum width equal to a control rect's width, recomputed whenever this
 * object's rect transform changes size.
 */
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.UI;

public class SetTopBarOffset : MonoBehaviour
{
    [UsedImplicitly]
    [SerializeField]
    private RectTransform _controlRect = null;
    [UsedImplicitly]
    [SerializeField]
    private LayoutElement _targetElement = null;
    
    ///////

    void OnRectTransformDimensionsChange()
    {
        _targetElement.minWidth = _controlRect.sizeDelta.x;
    }

    private void Update()
    {
    }
}

/*
 * Declares a screen type that adds nothing to ScreenBaseOverride.
 */
using Fox.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valdaro.Gameplay;
using DG.Tweening;
using UnityEngine.Scripting;
using Valdaro.Core;

namespace Valdaro.UI
{
    public class QuestsPanel : ScreenBaseOverride
    {

    }
}

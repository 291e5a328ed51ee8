/*
 * Tints the Image on the same object along the colors array according to its fill amount, keeping
 * the image's own alpha.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class ProgressColorFader : MonoBehaviour
    {
        private Image _image;
        public Color[] colors = { Color.red, Color.yellow, Color.green };
         void Start()
        {
            _image = GetComponent<Image>();
        }

        void Update()
        {
            if (_image == null || colors.Length == 0)
                return;

            // The fill is scaled across the gaps between colors. With three colors and a fill of
            // 0.75, ratio is 1.5, firstColor is 1, and the result is halfway between yellow and
            // green.
            float ratio = _image.fillAmount;
            ratio *= colors.Length - 1;
            int firstColor = Mathf.FloorToInt(ratio);

            Color currentColor = colors[0];

            // firstColor reaches the last index only at full fill, where that color is used
            // directly. With three colors, a fill of 1 gives ratio 2 and pure green; with one
            // color, the ratio is always 0.
            if (firstColor >= 0)
            {
                //lerp
                if (firstColor + 1 < colors.Length)
                {
                    float lerpValue = ratio - firstColor;
                    currentColor = Color.Lerp(colors[firstColor], colors[firstColor + 1], lerpValue);
                }
                else if (firstColor < colors.Length)
                {
                    currentColor = colors[firstColor];
                }
                else
                {
                    currentColor = colors[colors.Length - 1];
                }
            }
            // Only the RGB channels are driven, so fades on the image's alpha are preserved.
            currentColor.a = _image.color.a;
            _image.color = currentColor;
        }
    }
}

/*
 * Holds the shared UI colours, font, font size and button colour blocks as static fields. Two
 * helpers sit beside them: one loads icon sprites from Resources, and one picks an icon colour
 * from the interactable, hover and active states.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VUI
{
    public class StyleSheet
    {
        public static Color accent = Convert.Color("#83DCFF");

        public static Color panelBackgroundColor = new Color(0.12f, 0.12f, 0.12f, 0.95f);
        public static Font Font = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
        public static Color iconColor = new Color(1f, 1f, 1f, 1f);
        public static Color iconColorDisabled = new Color(0.45f, 0.45f, 0.45f, 1f);
        /// <summary>
        /// Static initializers run in textual order. Fields that copy another field, such as this
        /// one and buttonBorderColor, and the colour blocks below must stay after the fields they
        /// read; otherwise they get a transparent default colour.
        /// </summary>
        public static Color sliderHandleColor = iconColor;
        public static Color sliderHandleColorDisabled = new Color(0.30f, 0.30f, 0.30f, 1f);
        public static Color sliderFillColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Color sliderFillColorDisabled = new Color(0.30f, 0.30f, 0.30f, 1f);
        public static Color sliderEmptyColor = new Color(0f, 0f, 0f, 0.9f);
        public static Color sliderEmptyColorDisabled = new Color(0f, 0f, 0f, 0.5f);
        public static Color scrollHandleColor = new Color(0.19f, 0.19f, 0.19f, 1f);
        public static Color scrollBackgroundColor = new Color(0f, 0f, 0f, 1f);
        public static Color tooltipBackgroundColor = new Color(0.67f, 0.67f, 0.67f, 1f);

        public static Color buttonBackgroundColor = new Color(0.3f, 0.3f, 0.3f, 1f);
        public static Color buttonBorderColor = sliderFillColor;

        public static int fontSize = 16;

        /// <summary>
        /// A zero fade duration makes state changes switch colour at once. ColorsActive differs
        /// from this normal set only by showing accent when the control is not hovered.
        /// </summary>
        public static ColorBlock Colors = new ColorBlock()
        {
            normalColor = iconColor,
            highlightedColor = accent,
            pressedColor = accent,
            selectedColor = iconColor,
            disabledColor = iconColorDisabled,
            colorMultiplier = 1.0f,
            fadeDuration = 0f
        };

        public static ColorBlock ColorsActive = new ColorBlock()
        {
            normalColor = accent,
            highlightedColor = accent,
            pressedColor = accent,
            selectedColor = iconColor,
            disabledColor = iconColorDisabled,
            colorMultiplier = 1.0f,
            fadeDuration = 0f
        };

        public static Sprite LoadIcon(string iconName)
        {
            // The path is relative to a Resources folder, and Resources.Load returns null when no
            // sprite exists there.
            return Resources.Load<Sprite>("images/icons/" + iconName);
        }

        /// <summary>
        /// Disabled wins over every other state. When interactable and hovered, the result is
        /// accent whether active or not; when interactable and not hovered, it is iconColor if
        /// inactive and accent if active.
        /// </summary>
        public static Color SelectColor(bool interactable, bool hovered = false, bool active = false)
        {
            if (!interactable) return ColorsActive.disabledColor;
            return !active
                ? (hovered ? Colors.highlightedColor : Colors.normalColor)
                : (hovered ? ColorsActive.highlightedColor : ColorsActive.normalColor);
        }
    }
}

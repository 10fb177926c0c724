/*
 * Sets up a uGUI Text that fills its parent minus padding, using the style sheet's font and normal
 * colour, and can follow a shared string value. SetInteractable swaps between the active colour
 * and the disabled colour. SetActiveColor replaces the active colour and applies it at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VUI
{
    public class Label : MonoBehaviour, IComponent
    {
        public GameObject MainGO { get; private set; }

        public Text LabelText;
        private Color activeColor = StyleSheet.Colors.normalColor;
        /// <summary>
        /// Both colours are copied from the style sheet when the component is created, so later
        /// style sheet changes do not reach an existing label.
        /// </summary>
        private Color disabledColor = StyleSheet.ColorsActive.disabledColor;

        internal string Text
        {
            get { return LabelText.text; }
            set { LabelText.text = value; }
        }
    
        public Label Init(
            string content,
            bool supportRichText = true,
            int fontSize = 16,
            int padding = 0,
            TextAnchor alignment = TextAnchor.MiddleLeft,
            UIParam<string> param = null)
        {
            MainGO = gameObject;
            LabelText = MainGO.AddComponent<Text>();
            LabelText.font = StyleSheet.Font;
            LabelText.fontSize = fontSize;
            LabelText.text = content;
            LabelText.alignment = alignment;
            LabelText.supportRichText = supportRichText;
            // Long text wraps at the rect's width instead of running past it.
            LabelText.horizontalOverflow = HorizontalWrapMode.Wrap;
            LabelText.color = activeColor;

            // Adding the Text component brings a RectTransform with it, so GetComponent finds one
            // here.
            RectTransform r = MainGO.GetComponent<RectTransform>();
            r.anchorMin = new Vector2(0, 0);
            r.anchorMax = new Vector2(1, 1);
            r.offsetMin = new Vector2(padding, padding);
            r.offsetMax = new Vector2(-padding, -padding);

            if (param != null)
            {
                param.OnChange += ((string newText) =>
                {
                    LabelText.text = newText;
                });
            }
            return this;
        }

        public void SetInteractable(bool interactable)
        {
            LabelText.color = interactable ? activeColor : disabledColor;
        }

        internal void SetActiveColor(Color newColor)
        {
            activeColor = newColor;
            LabelText.color = activeColor;
        }
    }
}

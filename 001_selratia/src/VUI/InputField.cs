/*
 * Wraps a uGUI InputField whose text is drawn by a Label child, and keeps it in step with an
 * optional shared string value. Finishing an edit sends the text to the callback and to the param.
 * Param changes replace the text without raising the field's events. SetInteractable switches the
 * field and greys the label together.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace VUI
{
    public class InputField : MonoBehaviour, IComponent
    {
        public GameObject MainGO { get; private set; }
        public UnityEngine.UI.InputField TextInput;
        public Label Text;

        public InputField Init(
          string content,
          UnityEngine.UI.InputField.ContentType contentType = UnityEngine.UI.InputField.ContentType.DecimalNumber,
          UIParam<string> param = null,
          Action<string> cb = null,
          int fontSize = 14,
          int padding = 0,
          TextAnchor alignment = TextAnchor.MiddleLeft)
        {
            MainGO = this.gameObject;


            RectTransform r = MainGO.AddComponent<RectTransform>();
            r.anchorMin = new Vector2(0, 0);
            r.anchorMax = new Vector2(1, 1);
            // padding insets the field on all four sides from the parent it fills; for example,
            // padding 4 leaves a 4-unit margin on each side.
            r.offsetMin = new Vector2(padding, padding);
            r.offsetMax = new Vector2(-padding, -padding);

            // InputField
            GameObject go = new GameObject("Input");
            go.transform.SetParent(MainGO.transform, false);
            RectTransform inputFieldRT = go.AddComponent<RectTransform>();
            inputFieldRT.anchorMin = new Vector2(0, 0);
            inputFieldRT.anchorMax = new Vector2(1, 1);
            inputFieldRT.pivot = new Vector2(0.5f, 0.5f);
            inputFieldRT.offsetMin = new Vector2(0, 0);
            inputFieldRT.offsetMax = new Vector2(0, 0);

            TextInput = go.AddComponent<UnityEngine.UI.InputField>();
            TextInput.contentType = contentType;

            // The label's Text becomes the input's textComponent, so the field draws its text
            // through it. Rich text is off, so markup that the user types is shown literally.
            Text = ComponentFactory.Create<Label>(go, "Text").Init(content, supportRichText: false, fontSize: fontSize, alignment: alignment);

            TextInput.textComponent = Text.LabelText;

            TextInput.text = content;

            // onEndEdit fires when editing finishes, on submit or loss of focus, not on each
            // keystroke, so the callback and the param only see finished values.
            TextInput.onEndEdit.AddListener((newVal =>
            {
                cb?.Invoke(newVal);
                param?.SetValue(newVal);
            }));

            if (param != null)
            {
                // SetTextWithoutNotify replaces the text without firing the field's change events,
                // so nothing is sent back into the param.
                param.OnChange += TextInput.SetTextWithoutNotify;
            }

            return this;
        }

        public virtual void SetInteractable(bool interactable)
        {
            TextInput.interactable = interactable;
            Text.SetInteractable(interactable);
        }
    }
}

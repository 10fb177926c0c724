/*
 * Turns the text field into a float field. Finished edits are parsed, clamped to [minValue,
 * maxValue], published to the param and the callback, and then written back as the displayed text.
 * Text that does not parse reverts to the last accepted value.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace VUI
{
    public class InputFieldNumber : InputField
    {
        /// <summary>
        /// The last accepted value as text, restored when an edit cannot be parsed.
        /// </summary>
        private string valueAsString;

        public InputFieldNumber Init(
          float defaultValue,
          UIParam<float> param = null,
          Action<float> cb = null,
          int fontSize = 16,
          int padding = 0,
          float minValue = float.MinValue,
          float maxValue = float.MaxValue,
          TextAnchor alignment = TextAnchor.MiddleLeft)
        {
            valueAsString = defaultValue.ToString();

            // The base gets no param or callback, so its own end-edit listener does nothing and
            // all publishing happens in the listener below.
            base.Init(valueAsString, UnityEngine.UI.InputField.ContentType.DecimalNumber, fontSize: fontSize, alignment: alignment);

            TextInput.onEndEdit.AddListener((onEndEdit =>
            {
                if(float.TryParse(onEndEdit, NumberStyles.Float, CultureInfo.CurrentCulture, out float val)
                   || float.TryParse(onEndEdit, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                {
                    // For example, with maxValue 10, typing 25 publishes 10 and the field then
                    // shows 10.
                    val = Mathf.Clamp(val, minValue, maxValue);
                    param?.SetValue(val);
                    cb?.Invoke(val);
                    SetValueWithoutNotify(val);
                    return;
                }
                TextInput.text = valueAsString;
            }));

            if(param != null)
            {
                param.OnChange += SetValueWithoutNotify;
            }

            return this;
        }

        public void SetValueWithoutNotify(float newVal)
        {
            valueAsString = newVal.ToString();
            TextInput.SetTextWithoutNotify(valueAsString);
        }
    }
}

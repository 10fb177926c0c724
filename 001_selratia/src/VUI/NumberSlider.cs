/*
 * Pairs an optional float input box with a horizontal slider, both tied to the same optional
 * UIParam<float> and callback. Dragging the slider publishes its value; typing a number publishes
 * it through the input box. Param changes reach the slider through updateSliderValue. Unless that
 * end has a hard limit, it widens the slider's range around an out-of-range value and resets it to
 * the initial bounds once values come back. isSelfChange keeps the slider's own changes from being
 * fed back into it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace VUI
{
    public class NumberSlider : MonoBehaviour, IComponent
    {
        public GameObject MainGO { get; private set; }

        private Slider slider;
        private InputFieldNumber inputField;
        private Image handleIcon;
        private Image fillIcon;
        private Image emptyAreaIcon;
        private Image backgroundIcon;

        /// <summary>
        /// With a hard limit, that end of the slider never moves; without one, updateSliderValue
        /// may stretch it. These flags also decide whether the input box clamps to minValue and
        /// maxValue.
        /// </summary>
        private bool hardMax;
        private bool hardMin;

        /// <summary>
        /// The bounds given to Init, restored when values come back inside them.
        /// </summary>
        private float initialMin;
        private float initialMax;
        /// <summary>
        /// True only while the slider's own change handler publishes, so updateSliderValue ignores
        /// the echo from the param.
        /// </summary>
        private bool isSelfChange;

        public NumberSlider Init(
          UIParam<float> param = null,
          Action<float> cb = null,
          float defaultValue = 0,
          float minValue = 0f,
          float maxValue = 100f,
          bool showNumberInput = true,
          bool wholeNumbers = false,
          bool hardMaxLimit = false,
          bool hardMinLimit = true,
          string tooltipText = null,
          bool interactable = true)
        {
            this.hardMin = hardMinLimit; 
            this.hardMax = hardMaxLimit;
            this.initialMin = minValue;
            this.initialMax = maxValue;

            MainGO = this.gameObject;
            HorizontalLayoutGroup horizontalLayoutGroup = MainGO.AddComponent<HorizontalLayoutGroup>();
            horizontalLayoutGroup.childForceExpandHeight = false;
            horizontalLayoutGroup.childForceExpandWidth = false;
            horizontalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
            horizontalLayoutGroup.spacing = 10f;
            // A param's current value overrides defaultValue for both the input box and the
            // slider.
            if (param != null)
            {
                defaultValue = param.GetValue();
            }
            if (showNumberInput)
            {
                inputField = ComponentFactory.Create<InputFieldNumber>(MainGO, "NumberInput")
                  .Init(
                    defaultValue,
                    param,
                    (newVal =>
                    {
                        cb?.Invoke(newVal);
                        // Without a param nothing else would move the slider, so it is updated
                        // here directly.
                        if (param == null)
                        {
                            updateSliderValue(newVal);
                        }
                    }),
                    16,
                    0,
                    hardMin?minValue:float.MinValue,
                    hardMax?maxValue:float.MaxValue
                    );

                LayoutElement l2 = inputField.MainGO.AddComponent<LayoutElement>();
                // The box is as tall as the style sheet's font size plus 2, with a fixed width of
                // 50.
                l2.preferredHeight = StyleSheet.fontSize + 2;
                l2.preferredWidth = 50;
                l2.minHeight = StyleSheet.fontSize + 2;
                l2.minWidth = 50;
            }
            AddSlider(MainGO, "Slider", param, cb, defaultValue, minValue, maxValue, wholeNumbers);
            // Set after AddSlider, so the change goes through the slider's listener. For example,
            // with a 0–100 range and a default of 50 the value moves from 0 to 50, which publishes
            // 50 to the param and calls cb once. A default outside the range is clamped by the
            // Slider.
            slider.value = defaultValue;
            // SetInteractable recolours the slider images, so it can only run after AddSlider has
            // created them.
            SetInteractable(interactable);
            return this;
        }

        public virtual void SetInteractable(bool interactable)
        {
            slider.interactable = interactable;
            if (inputField != null)
            {
                inputField.SetInteractable(interactable);
            }
            fillIcon.color = interactable ? StyleSheet.sliderFillColor : StyleSheet.sliderFillColorDisabled;
            handleIcon.color = interactable ? StyleSheet.sliderHandleColor : StyleSheet.sliderHandleColorDisabled;
            emptyAreaIcon.color = interactable ? StyleSheet.sliderEmptyColor : StyleSheet.sliderEmptyColorDisabled;
        }

        /// <summary>
        /// Builds the slider's children: a transparent hit area, the empty track, the fill and the
        /// handle. It then wires the value listener and, when there is a param, the OnChange
        /// handler.
        /// </summary>
        private void AddSlider(
          GameObject xParent,
          string name,
          UIParam<float> param = null,
          Action<float> cb = null,
          float defaultValue = 0,
          float minValue = 0.0f,
          float maxValue = 100f,
          bool wholeNumbers = false)
        {
            GameObject sliderGO = new GameObject(name);
            sliderGO.transform.SetParent(xParent.transform, false);

            // flexibleWidth 1 lets the slider take all the row width left after the input box,
            // with 40 as its minimum.
            LayoutElement layoutElement = sliderGO.AddComponent<LayoutElement>();
            layoutElement.preferredWidth = 40;
            layoutElement.preferredHeight = 16;
            layoutElement.minWidth = 40;
            layoutElement.minHeight = 16;
            layoutElement.flexibleWidth = 1f;
            this.slider = sliderGO.AddComponent<Slider>();
            RectTransform sliderRect = sliderGO.GetComponent<RectTransform>();

            // A fully transparent image over the whole slider still receives raycasts, so presses
            // anywhere in the slider's height reach the Slider, not just presses on the thin
            // track.
            GameObject hitGO = new GameObject("Hit");
            this.backgroundIcon = hitGO.AddComponent<Image>();
            this.backgroundIcon.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            hitGO.transform.SetParent(sliderGO.transform, false);
            RectTransform hitRect = hitGO.GetComponent<RectTransform>();
            hitRect.pivot = new Vector2(0.5f, 0.5f);
            hitRect.anchorMin = new Vector2(0.0f, 0.0f);
            hitRect.anchorMax = new Vector2(1f, 1f);
            hitRect.offsetMin = new Vector2(0.0f, 0.0f);
            hitRect.offsetMax = new Vector2(0.0f, 0.0f);

            GameObject emptyGO = new GameObject("Empty");
            this.emptyAreaIcon = emptyGO.AddComponent<Image>();
            this.emptyAreaIcon.color = StyleSheet.sliderEmptyColor;
            emptyGO.transform.SetParent(sliderGO.transform, false);
            RectTransform emptyRect = emptyGO.GetComponent<RectTransform>();
            emptyRect.pivot = new Vector2(0.5f, 0.5f);
            emptyRect.anchorMin = new Vector2(0.0f, 0.0f);
            emptyRect.anchorMax = new Vector2(1f, 1f);
            // Inset 6 units at the top and the bottom, so at a height of 16 the track is 4 units
            // tall.
            emptyRect.offsetMin = new Vector2(0.0f, 6f);
            emptyRect.offsetMax = new Vector2(0.0f, -6f);

            GameObject fillGO = new GameObject("Fill");
            this.fillIcon = fillGO.AddComponent<Image>();
            this.fillIcon.color = StyleSheet.sliderFillColor;
            RectTransform fillRect = fillGO.GetComponent<RectTransform>();
            fillGO.transform.SetParent(sliderGO.transform, false);
            fillRect.offsetMin = new Vector2(0.0f, 6f);
            fillRect.offsetMax = new Vector2(0.0f, -6f);

            GameObject handleGO = new GameObject("Handle");
            RectTransform handleRect = handleGO.AddComponent<RectTransform>();
            handleGO.transform.SetParent(sliderGO.transform, false);
            this.handleIcon = handleGO.AddComponent<Image>();
            this.handleIcon.sprite = StyleSheet.LoadIcon("Slider_Handle_A");
            this.handleIcon.color = StyleSheet.sliderHandleColor;
            handleRect.pivot = new Vector2(0.5f, 0.5f);
            handleRect.anchorMin = new Vector2(0.5f, 0.5f);
            handleRect.anchorMax = new Vector2(0.5f, 0.5f);
            handleRect.offsetMin = new Vector2(0.0f, 0.0f);
            handleRect.offsetMax = new Vector2(0.0f, 0.0f);
            handleRect.sizeDelta = new Vector2(16f, 0.0f);

            this.slider.fillRect = fillRect;
            this.slider.handleRect = handleRect;
            // value is zeroed before the range is set; Init assigns the real starting value
            // afterwards.
            this.slider.value = 0.0f;
            this.slider.minValue = minValue;
            this.slider.maxValue = maxValue;
            this.slider.wholeNumbers = wholeNumbers;

            // isSelfChange brackets the publish. If the param raises OnChange in response,
            // updateSliderValue returns early and leaves the slider and its range untouched.
            this.slider.onValueChanged.AddListener((UnityEngine.Events.UnityAction<float>)(val =>
            {
                isSelfChange = true;
                param?.SetValue(val);
                cb?.Invoke(val);
                isSelfChange = false;
            }));

            Navigation navigation = this.slider.navigation;
            // Navigation is off, so keyboard or gamepad input never selects the slider.
            navigation.mode = Navigation.Mode.None;
            this.slider.navigation = navigation;

            if (param != null)
            {
                param.OnChange += (System.Action<float>)(updateSliderValue);
            }
        }

        private void updateSliderValue (float newVal)
        {
            // The slider already shows a change it made itself, so the echo from the param is
            // dropped.
            if (isSelfChange)
                return;

            if (hardMax == false)
            {
                // Example with the range 0–100 and newVal 150: the midpoint is 50 and the new max
                // is 50 + 2 × 100 = 250. A later value of 80 is at or below initialMax, so max
                // returns to 100. A value such as 200 lies between initialMax and the stretched
                // max and leaves the range as it is.
                float midPoint = this.slider.minValue + (this.slider.maxValue - this.slider.minValue)/2;
                // Check if the slider needs to update max value
                if (newVal > this.slider.maxValue)
                {
                    slider.maxValue = midPoint + (2 * Mathf.Abs(newVal - midPoint));
                }
                else if (newVal <= this.initialMax)
                {
                    // If new value is smaller than initial max, reset max slider value
                    this.slider.maxValue = this.initialMax;
                }
            }

            if (hardMin == false)
            {
                float midPoint = this.slider.minValue + (this.slider.maxValue - this.slider.minValue)/2;
                if (newVal < this.slider.minValue)
                {
                    // Example with the range 0–100 and newVal -20: the midpoint is 50 and the new
                    // min is 50 - 2 × 70 = -90. The midpoint is recomputed above because the max
                    // branch may already have moved the range.
                    slider.minValue = midPoint - (2 * Mathf.Abs(newVal - midPoint));
                }
                else if (newVal >= this.initialMin)
                {
                    this.slider.minValue = this.initialMin;
                }
            }
            // Moves the handle without firing onValueChanged, so the value is not published again.
            // At a hard end, the Slider shows an out-of-range value clamped to that bound.
            this.slider.SetValueWithoutNotify(newVal);
        }
    }
}

/*
 * Builds a horizontal, handle-less slider used as a progress bar, optionally bound both ways to a
 * UIParam<float>. User changes push the value to the param and to the callback. Outside changes to
 * the param move the bar without firing those again. Unless a limit is hard, a value beyond the
 * range stretches that end, and the end snaps back to its initial bound once a value returns
 * inside it. The isSelfChange flag keeps the param's own OnChange echo from being applied back
 * while the slider is writing to it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VUI
{
    public class ProgressBar : MonoBehaviour, IComponent
    {
        public GameObject MainGO { get; private set; }
        private Slider slider;
        private Image fillIcon;
        private Image emptyAreaIcon;
        /// <summary>
        /// When false, that end of the range may stretch past its initial value. By default the
        /// minimum is hard and the maximum is soft.
        /// </summary>
        private bool hardMax;
        private bool hardMin;
        /// <summary>
        /// Bounds given to Init; each is restored when a value comes back within it.
        /// </summary>
        private float initialMin;
        private float initialMax;
        /// <summary>
        /// True only while the slider's own change handler is running.
        /// </summary>
        private bool isSelfChange;
        private UIParam<float> boundParam;

        /// <summary>
        /// A bound param overrides defaultValue with the param's current value.
        /// </summary>
        public ProgressBar Init(UIParam<float> param = null, Action<float> cb = null, float defaultValue = 0.0f, float minValue = 0.0f, float maxValue = 100f, bool showNumberInput = true, bool wholeNumbers = false, bool hardMaxLimit = false, bool hardMinLimit = true, string tooltipText = null, bool interactable = true)
        {
            hardMin = hardMinLimit;
            hardMax = hardMaxLimit;
            initialMin = minValue;
            initialMax = maxValue;

            // Main GO holder
            MainGO = gameObject;
            var hz = MainGO.AddComponent<HorizontalLayoutGroup>();
            hz.childForceExpandHeight = false;
            hz.childForceExpandWidth = false;
            hz.childAlignment = TextAnchor.MiddleLeft;
            hz.spacing = 10f;

            if (param != null)
            {
                defaultValue = param.GetValue();
            }

            AddSlider(MainGO, "Slider", param, cb, defaultValue, minValue, maxValue, wholeNumbers);
            // A bound value goes through the param's own path, so a soft end stretches to it
            // rather than the value being clamped and written back.
            if (param != null)
                updateSliderValue(defaultValue);
            // The slider was left at 0, so any different starting value (clamped to the range)
            // fires onValueChanged once and reaches the param and cb; a bound value is in place.
            slider.value = defaultValue;

            SetInteractable(interactable);

            return this;
        }

        public virtual void SetInteractable(bool interactable)
        {
            slider.interactable = interactable;
            fillIcon.color = interactable ? StyleSheet.sliderFillColor : StyleSheet.sliderFillColorDisabled;
            emptyAreaIcon.color = interactable ? StyleSheet.sliderEmptyColor : StyleSheet.sliderEmptyColorDisabled;
        }

        /// <summary>
        /// Fill and background span the slider minus 6 units at top and bottom, so the 16-unit-high
        /// bar shows a 4-unit strip. As fillRect, the fill has its horizontal extent driven by the
        /// Slider. No handle is created.
        /// </summary>
        private void AddSlider(GameObject xParent, string name, UIParam<float> param = null, Action<float> cb = null, float defaultValue = 0f, float minValue = 0f, float maxValue = 100f, bool wholeNumbers = false)
        {

            GameObject goSlider = new GameObject(name);
            goSlider.transform.SetParent(xParent.transform, false);
            var sizeSetterSlider = goSlider.AddComponent<LayoutElement>();
            sizeSetterSlider.preferredWidth = 100;
            sizeSetterSlider.preferredHeight = 16;
            sizeSetterSlider.minWidth = 100;
            sizeSetterSlider.minHeight = 16;
            sizeSetterSlider.flexibleWidth = 1;
            this.slider = goSlider.AddComponent<Slider>();

            // Background
            var goBackground = new GameObject("Empty");
            emptyAreaIcon = goBackground.AddComponent<Image>();
            emptyAreaIcon.color = StyleSheet.sliderEmptyColor;

            goBackground.transform.SetParent(goSlider.transform, false);
            var rectBackground = goBackground.GetComponent<RectTransform>();
            rectBackground.pivot = new Vector2(.5f, .5f);
            rectBackground.anchorMin = new Vector2(0, 0f);
            rectBackground.anchorMax = new Vector2(1f, 1f);
            rectBackground.offsetMin = new Vector2(0f, 6);
            rectBackground.offsetMax = new Vector2(0f, -6);

            // Fill Area
            var fill = new GameObject("Fill");
            fillIcon = fill.AddComponent<Image>();
            fillIcon.color = StyleSheet.sliderFillColor;

            var rectTransf = fill.GetComponent<RectTransform>();
            fill.transform.SetParent(goSlider.transform, false);
            rectTransf.offsetMin = new Vector2(0, 6);
            rectTransf.offsetMax = new Vector2(0, -6);

            // Handle

            // Main part
            slider.fillRect = rectTransf;
            slider.handleRect = null;
            slider.value = 0;
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.wholeNumbers = wholeNumbers;
            // Values flow from the slider to the param and then to cb. The flag makes
            // updateSliderValue ignore any OnChange raised by param.SetValue.
            slider.onValueChanged.AddListener((float val) =>
            {
                isSelfChange = true;
                param?.SetValue(val);
                cb?.Invoke(val);
                isSelfChange = false;
            });

            if (param != null)
            {
                boundParam = param;
                param.OnChange += updateSliderValue;
            }
        }

        private void OnDestroy()
        {
            if (boundParam != null)
            {
                boundParam.OnChange -= updateSliderValue;
            }
        }

        void updateSliderValue(float newVal)
        {
            // if comes from this slider, skip
            if (isSelfChange)
            {
                return;
            }

            if (!hardMax)
            {
                // Soft max example: with range 0–100 (avg 50) and newVal 130, the max becomes 50 +
                // 2*80 = 210. A later value at or below initialMax, such as 90, restores the max
                // to 100. Values between initialMax and the stretched max keep the stretched max.
                var avg = slider.minValue + (slider.maxValue - slider.minValue) / 2;
                if (newVal > slider.maxValue)
                {
                    // soft mac: make range twice bigger than difference between the middle of the range and the new value 
                    slider.maxValue = avg + 2 * Mathf.Abs(newVal - avg);
                }
                else if (newVal <= initialMax)
                {
                    // back to initial
                    slider.maxValue = initialMax;
                }
            }

            if (!hardMin)
            {
                // avg is recomputed here, after any change to the max. With hardMin off, range
                // 0–100 and newVal -20, the min becomes 50 - 2*70 = -90.
                var avg = slider.minValue + (slider.maxValue - slider.minValue) / 2;
                if (newVal < slider.minValue)
                {
                    // soft mac: make range twice bigger than difference between the middle of the range and the new value 
                    slider.minValue = avg - 2 * Mathf.Abs(newVal - avg);
                }
                else if (newVal >= initialMin)
                {
                    // back to initial
                    slider.minValue = initialMin;
                }
            }

            // Moves the bar without firing onValueChanged, so the param and cb are not called
            // back. The Slider clamps the value to its range, which matters when a limit is hard.
            slider.SetValueWithoutNotify(newVal);
        }
    }
}

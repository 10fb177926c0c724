/*
 * Builds a horizontal slider from code and binds it both ways to an optional UIParam<float> and an
 * optional callback. Init adds a centred horizontal layout, takes the start value from the param
 * when one is given, creates the slider hierarchy through AddSlider and applies the interactable
 * colours. Moving the slider writes to the param and calls the callback. A change to the param
 * moves the slider without notifying and also calls PushInteractionTimed on the scene's
 * FPSController.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VUI
{
    public class TimeSlider : MonoBehaviour, IComponent
    {

        /// <summary>
        /// These fields are filled by AddSlider, and SetInteractable reads them, so SetInteractable
        /// cannot run before AddSlider.
        /// </summary>
        private Slider slider;
        private Image handleIcon;
        private Image fillIcon;
        private Image emptyAreaIcon;
        private Image backgroundIcon;

        public GameObject MainGO { get; private set; }

        public TimeSlider Init(UIParam<float> param = null, System.Action<float> cb = null,
            float defaultValue = 0.0f, float minValue = 0.0f, float maxValue = 100.0f, bool wholeNumbers = false,
            string tooltipText = null,
            bool interactable = true)
        {

            MainGO = gameObject;

            HorizontalLayoutGroup gg = MainGO.AddComponent<HorizontalLayoutGroup>();
            gg.childForceExpandHeight = false;
            gg.childForceExpandWidth = false;
            gg.childAlignment = TextAnchor.MiddleCenter;
            if (param != null)
            {
                // A bound param overrides defaultValue, so the slider starts at the param's
                // current value.
                defaultValue = param.GetValue();
                // Looked up once here; the closure keeps this reference for every later change.
                FPSController f = FindObjectOfType<FPSController>();
                param.OnChange += val =>
                {
                    f.PushInteractionTimed(2f-.1f);
                };

            }

            slider = AddSlider(MainGO, "Slider", param, cb, 
                defaultValue, minValue, maxValue, wholeNumbers).GetComponent<Slider>();
            // Assigning value goes through the notifying setter. When the clamped default differs
            // from the slider's current 0, the listener already pushes it into param and cb during
            // Init.
            slider.value = defaultValue;
            SetInteractable(interactable);

            return this;
        }

        public virtual void SetInteractable(bool interactable)
        {
            slider.interactable = interactable;
            // backgroundIcon is left alone because the hit area stays transparent in both states.
            fillIcon.color = interactable ? StyleSheet.sliderFillColor : StyleSheet.sliderFillColorDisabled;
            handleIcon.color = interactable ? StyleSheet.sliderHandleColor : StyleSheet.sliderHandleColorDisabled;
            emptyAreaIcon.color = interactable ? StyleSheet.sliderEmptyColor : StyleSheet.sliderEmptyColorDisabled;
        }
        private GameObject AddSlider(GameObject xParent, string name, 
            UIParam<float> param=null, System.Action<float> cb = null,
            float defaultValue = 0.0f, float minValue = 0.0f, float maxValue = 100.0f, bool wholeNumbers = false)
        {

            GameObject gSlider = new GameObject(name);
            gSlider.transform.SetParent(xParent.transform, false);

            // Preferred height is 25 and minimum width 300; the very large flexible weight lets
            // this slider take almost all spare width in its row.
            LayoutElement le = gSlider.AddComponent<LayoutElement>();
            le.preferredHeight = 25f;
            le.minWidth = 300f;
            le.flexibleWidth = 10000f;

            Slider slider = gSlider.AddComponent<Slider>();

            RectTransform sliderRect = gSlider.GetComponent<RectTransform>();

            // A fully transparent Image covers the whole slider and gives the pointer a
            // full-height target, even though the visible track is thinner.
            GameObject backgroundHit = new GameObject("Hit");
            backgroundIcon = backgroundHit.AddComponent<Image>();
            backgroundIcon.color = new Color(0f,0f,0f,0f);
            backgroundHit.transform.SetParent(gSlider.transform, false);
            RectTransform backgroundHitRect = backgroundHit.GetComponent<RectTransform>();
            backgroundHitRect.pivot = new Vector2(0.5f, 0.5f);
            backgroundHitRect.anchorMin = new Vector2(0.0f, 0.0f);
            backgroundHitRect.anchorMax = new Vector2(1f, 1f);
            backgroundHitRect.offsetMin = new Vector2(0f, 0f);
            backgroundHitRect.offsetMax = new Vector2(0f, 0f);

            GameObject background = new GameObject("Empty");
            emptyAreaIcon = background.AddComponent<Image>();
            emptyAreaIcon.color = StyleSheet.sliderEmptyColor;
            background.transform.SetParent(gSlider.transform, false);
            RectTransform backgroundRect = background.GetComponent<RectTransform>();
            backgroundRect.pivot = new Vector2(0.5f, 0.5f);
            backgroundRect.anchorMin = new Vector2(0.0f, 0.0f);
            backgroundRect.anchorMax = new Vector2(1f, 1f);
            // Inset 8 px from the top and bottom, so with the 25 px preferred height the visible
            // track is 9 px tall.
            backgroundRect.offsetMin = new Vector2(0f, 8f);
            backgroundRect.offsetMax = new Vector2(0f, -8f);

            GameObject fillArea = new GameObject("Fill");
            fillIcon = fillArea.AddComponent<Image>();
            fillIcon.color = StyleSheet.sliderFillColor;

            RectTransform fillAreaRect = fillArea.GetComponent<RectTransform>();
            fillArea.transform.SetParent(gSlider.transform, false);
            // Uses the same 8 px inset as the track; the Slider drives the fill's horizontal
            // anchors once it is assigned as fillRect.
            fillAreaRect.offsetMin = new Vector2(0f, 8f);
            fillAreaRect.offsetMax = new Vector2(0f, -8f);

            GameObject handle = new GameObject("Handle");
            RectTransform handleRect = handle.AddComponent<RectTransform>();
            handle.transform.SetParent(gSlider.transform, false);
            handleIcon = handle.AddComponent<Image>();
            handleIcon.color = StyleSheet.sliderHandleColor;
            handleRect.pivot = new Vector2(0.5f, 0.5f);
            handleRect.anchorMin = new Vector2(0.5f, 0f);
            handleRect.anchorMax = new Vector2(0.5f, 1f);
            // An 8 px wide, full-height bar whose anchors the Slider moves along the track.
            handleRect.offsetMin = new Vector2(-4f, 0f);
            handleRect.offsetMax = new Vector2(4f, 0f);

            slider.fillRect = fillAreaRect;
            slider.handleRect = handleRect;
            // Set before min and max, which then clamp it into the new range.
            slider.value = 0f;
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.wholeNumbers = wholeNumbers;

            // Every user change goes to both the param and the callback, and either may be null.
            slider.onValueChanged.AddListener(val => { param?.SetValue(val); cb?.Invoke(val); });
            if (param != null)
            {
                // SetValueWithoutNotify keeps an outside change to the param from firing
                // onValueChanged, which would write the value back into the param and call cb
                // again.
                param.OnChange += (val) => { slider.SetValueWithoutNotify(val); };
            }
            return gSlider;
        }
    }
}

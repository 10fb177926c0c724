/*
 * Shows one shared tooltip box after the pointer rests for one second over any object carrying
 * this component. The first Start creates the box under the object named UI and keeps it in a
 * static field, and every instance then reuses it. Pointer enter sets the text, sizes the
 * background to it, places the box near the pointer and starts the delayed show. Exit or a press
 * hides the box and stops the pending show.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VUI
{
    public class Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        public string tolltipText;

        private static GameObject theTooltip = null;
        /// <summary>
        /// The object whose text is currently shown; it lets a nested object's text survive an
        /// enter event on its ancestor.
        /// </summary>
        private static GameObject lastHoveredOn = null;

        const float padding = 4f;

        public void Start()
        {
            // Unity's overloaded null test also treats a destroyed tooltip as missing, so the box
            // is rebuilt.
            if (!theTooltip)
            {
                GameObject gUI = GameObject.Find("UI");

                theTooltip = new GameObject("tooltip");
                theTooltip.transform.SetParent(gUI.transform, false);
                RectTransform tooltipRect = theTooltip.AddComponent<RectTransform>();
                tooltipRect.pivot = new Vector2(0f, 1f);
                tooltipRect.anchorMin = new Vector2(0f, 1f);
                tooltipRect.anchorMax = new Vector2(0f, 1f);
                tooltipRect.sizeDelta = new Vector2(0f, 0f);

                GameObject backgroundGO = new GameObject("background");

                backgroundGO.transform.SetParent(theTooltip.transform, false);
                Image backgroundIcon = backgroundGO.AddComponent<Image>();
                backgroundIcon.color = StyleSheet.tooltipBackgroundColor;
                RectTransform backgroundRect = backgroundGO.GetComponent<RectTransform>();
                backgroundRect.pivot = new Vector2(0f, 1f);
                backgroundRect.anchorMin = new Vector2(0f, 1f);
                backgroundRect.anchorMax = new Vector2(0f, 1f);
                backgroundRect.sizeDelta = new Vector2(80f, 26f);
                // The background and text both ignore raycasts, so the box never blocks pointer
                // events to the objects beneath it.
                backgroundIcon.raycastTarget = false;


                GameObject textGO = new GameObject("text");
                textGO.transform.SetParent(theTooltip.transform, false);
                RectTransform textRect = textGO.AddComponent<RectTransform>();
                textRect.anchorMin = new Vector2(0f, 1f);
                textRect.anchorMax = new Vector2(0f, 1f);
                textRect.offsetMin = new Vector2(padding, -padding);
                // A zero-size rect at the top-left corner with overflow on both axes, so the text
                // grows right and down from the padded corner.
                textRect.offsetMax = new Vector2(padding, -padding);
                textRect.pivot = new Vector2(0f, 1f);
                Text text = textGO.AddComponent<Text>();
                text.supportRichText = true;
                text.color = new Color(0f, 0f, 0f);
                text.font = StyleSheet.Font;
                text.text = "empty...";
                text.horizontalOverflow = HorizontalWrapMode.Overflow;
                text.verticalOverflow = VerticalWrapMode.Overflow;
                text.raycastTarget = false;

                theTooltip.SetActive(false);
            }
        }

        System.Collections.IEnumerator ActivateTooltip()
        {
            yield return new WaitForSeconds(1);
            theTooltip.SetActive(true);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            RectTransform tRect = theTooltip.GetComponent<RectTransform>();
            tRect.SetAsLastSibling();

            // Found by the child names given in Start, so those names must match.
            Text text =
                theTooltip.transform.Find("text").gameObject.GetComponent<Text>();
            RectTransform trect =
                theTooltip.transform.Find("background").gameObject.GetComponent<RectTransform>();

            // The text is replaced unless the previous target is a descendant of this object. When
            // a nested object and its ancestor both receive enter, the inner object's text stays.
            if (!lastHoveredOn || lastHoveredOn == gameObject || !lastHoveredOn.transform.IsChildOf(gameObject.transform))
            {
                lastHoveredOn = gameObject;
                text.text = tolltipText;
            }

            // The background is the text's preferred size plus the padding on every side.
            Vector2 size = new Vector2(text.preferredWidth + (2 * padding), text.preferredHeight + (2 * padding));
            trect.sizeDelta = size;

            // Placed 10 px right of and below the pointer, then pushed back on screen. Example:
            // with a screen width of 1920, pointer x of 1900 and box width of 120, x starts at
            // 1910; its right edge at 2030 passes 1920, so x becomes 1800.
            Vector3 tPos = new Vector3(eventData.position[0] + 10, eventData.position[1] - 10, 0);
            if (tPos.x + (size.x) > Screen.width) tPos.x = Screen.width - size.x;
            if (tPos.y - size.y < 0) tPos.y = size.y + 10;

            tRect.position = tPos;

            // Each enter starts its own one-second wait, which only StopAllCoroutines on this
            // component cancels.
            StartCoroutine(ActivateTooltip());
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            theTooltip.SetActive(false);
            StopAllCoroutines();
            // Clearing this lets the next object entered set its own text.
            lastHoveredOn = null;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Unlike exit, this keeps lastHoveredOn, so a press only hides the box.
            theTooltip.SetActive(false);
            StopAllCoroutines();
        }
    }
}

/*
 * Builds a collapsible section header for a Panel: a clickable arrow and a label, optionally with
 * a faint top line and a bottom spacer placed in the panel's content. The section's members are
 * the panel group named after the label. AddRowWithLabel adds rows to that group and to a group
 * the caller chooses. Visibility is held in a UIParam<bool>: clicking flips it, and its OnChange
 * shows or hides every member and the spacer and swaps the arrow sprite. Rows must be added
 * through AddRowWithLabel after Init so they join the group and take the current state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VUI
{
    public class Rollout : MonoBehaviour, IComponent, IPointerClickHandler
    {
        public GameObject MainGO { get; private set; }
        Panel panel;
        /// <summary>
        /// Doubles as the group key in the panel, so two rollouts with the same label share
        /// members.
        /// </summary>
        string rolloutGroupName;

        Image arrowImage;
        Text labelText;
        Button button;

        /// <summary>
        /// Clicks change state by toggling Value, and the OnChange handler set in Init reacts to
        /// it, so setting Value from outside collapses or expands the section the same way.
        /// </summary>
        public UIParam<bool> groupIsVissible;

        /// <summary>
        /// Null when showBotSpacing is false; the null-conditional calls below skip it then.
        /// </summary>
        public GameObject bottomDiv { get; private set; }          // for iteration afterwards
        private Sprite onImg;
        private Sprite offImg;
        List<IComponent> rollGroup;

        /// <summary>
        /// labelName is used as the group key and passed to GetGroup, so it must not be null,
        /// because Dictionary keys cannot be null.
        /// </summary>
        public Rollout Init(Panel panel, bool isVisible = false, string labelName = null, string tooltipText = null, int arrowSize = 10, bool showTopLine = true, bool showBotSpacing = true)
        {

            MainGO = gameObject;
            MainGO.transform.SetParent(this.gameObject.transform, false);

            this.panel = panel;
            this.rolloutGroupName = labelName;
            this.rollGroup = panel.GetGroup(labelName);

            this.groupIsVissible = new UIParam<bool>(isVisible);

            // the same height for the label and the arrow
            var rolloutHeight = 32;

            // Height is default
            var rectTransform = MainGO.AddComponent<RectTransform>();
            rectTransform.sizeDelta = new Vector2(100, rolloutHeight);

            if (showTopLine)
            {
                var lineHeight = 2;

                var divGO = new GameObject(this.rolloutGroupName + "_div");
                divGO.transform.SetParent(MainGO.transform, false);
                var containerRect = divGO.AddComponent<RectTransform>();
                containerRect.anchorMin = new Vector2(0, 1);
                containerRect.anchorMax = new Vector2(1, 1);
                containerRect.pivot = new Vector2(0, 1);
                containerRect.offsetMin = new Vector2(0, 0);
                containerRect.offsetMax = new Vector2(0, 0);
                containerRect.sizeDelta = new Vector2(0f, lineHeight);

                var line = new GameObject("image");
                line.transform.SetParent(divGO.transform, false);

                var lineImg = line.AddComponent<Image>();
                lineImg.color = new Color(1, 1, 1, 0.02f);

                var rectTransform2 = line.GetComponent<RectTransform>();
                rectTransform2.pivot = new Vector2(0.5f, 0.5f);
                rectTransform2.anchorMin = new Vector2(0f, 0.5f);
                rectTransform2.anchorMax = new Vector2(1f, 0.5f);
                rectTransform2.sizeDelta = new Vector2(0f, lineHeight);
            }

            if (showBotSpacing)
            {
                // divider - bottom bar with extra padding to the rollout
                // IMPORTANT: put it to the container, instead of the main group to be independent of the rollout position
                this.bottomDiv = new GameObject(this.rolloutGroupName + "_spacing_div");
                // AddRowWithLabel moves this spacer to the last sibling after each new row, so it
                // stays below this section's rows as long as they are added in order.
                this.bottomDiv.transform.SetParent(this.panel.Container.transform, false);
                var containerRect = this.bottomDiv.AddComponent<RectTransform>();
                containerRect.anchorMin = new Vector2(0, 1);
                containerRect.anchorMax = new Vector2(1, 1);
                containerRect.pivot = new Vector2(0, 1);
                containerRect.offsetMin = new Vector2(0, 0);
                containerRect.offsetMax = new Vector2(0, 0);

                var bottomSpacing = 6;

                containerRect.sizeDelta = new Vector2(0f, bottomSpacing);
                this.bottomDiv.SetActive(isVisible);
            }

            // Arrows and collapse button
            string arrowIconName = "Caret";
            // Two sprites are loaded by name: "Caret" when open and "Caret_Off" when closed.
            onImg = StyleSheet.LoadIcon(arrowIconName);
            offImg = StyleSheet.LoadIcon(arrowIconName + "_Off");

            var arrow = new GameObject("Arrow");
            arrow.transform.SetParent(MainGO.transform, false);

            arrowImage = arrow.AddComponent<Image>();
            arrowImage.sprite = isVisible ? onImg : offImg;

            var rectArrow = arrowImage.GetComponent<RectTransform>();
            // The pivot sits on the arrow's right edge and the anchor at the header's left middle,
            // with x = 10. An arrow of size 10 therefore spans x 0 to 10.
            rectArrow.pivot = new Vector2(1f, 0.5f);
            rectArrow.anchorMin = new Vector2(0, .5f);
            rectArrow.anchorMax = new Vector2(0, .5f);
            rectArrow.offsetMin = new Vector2(10f, 0);
            rectArrow.offsetMax = new Vector2(10f, 0);
            rectArrow.sizeDelta = new Vector2(arrowSize, arrowSize);

            button = arrow.AddComponent<Button>();
            button.transition = Selectable.Transition.ColorTint;
            button.colors = StyleSheet.Colors;
            // The button starts interactable only if this component is enabled.
            button.interactable = this.enabled;

            var navigation = button.navigation;
            navigation.mode = Navigation.Mode.None;
            // Navigation is turned off so keyboard or gamepad selection never lands on the arrow.
            button.navigation = navigation;

            // react for outer change
            this.groupIsVissible.OnChange = (bool newState) =>
            {
                updateUIComponentsVisibility();
                updateArrow(newState);
            };

            // Clicks on the arrow are handled by this Button; clicks elsewhere on the header reach
            // OnPointerClick.
            button.onClick.AddListener(delegate ()
            {
                groupIsVissible.Value = !groupIsVissible.Value;
            });

            // Applies the initial state to any members already in the group.
            updateUIComponentsVisibility();

            // Label
            var labelTextGO = new GameObject(labelName + "_Label");
            labelTextGO.transform.SetParent(MainGO.transform, false);
            labelText = labelTextGO.AddComponent<Text>();

            labelText.font = StyleSheet.Font;
            labelText.fontSize = 16;
            labelText.text = labelName;
            labelText.alignment = TextAnchor.MiddleLeft;

            var textComponent = labelTextGO.GetComponent<RectTransform>();
            textComponent.pivot = new Vector2(0.5f, 0.5f);
            textComponent.anchorMin = new Vector2(0f, 0);
            textComponent.anchorMax = new Vector2(1f, 1f);
            textComponent.offsetMin = new Vector2(18, 0);
            textComponent.offsetMax = new Vector2(14, 0);

            var sizeDelta = new Vector2(100, rolloutHeight);
            var sizeSetter = MainGO.AddComponent<LayoutElement>();
            sizeSetter.minWidth = sizeDelta[0];
            sizeSetter.minHeight = sizeDelta[1];
            // Fixed 32-unit minimum height; flexibleWidth lets the header stretch across the
            // content.
            sizeSetter.flexibleWidth = 1;

            return this;
        }


        /// <summary>
        /// Shows or hides every component in the group, including components that are also listed
        /// in other groups.
        /// </summary>
        public void updateUIComponentsVisibility()
        {
            foreach (var child in rollGroup)
            {
                child.MainGO.SetActive(groupIsVissible.Value);
            }

            bottomDiv?.SetActive(groupIsVissible.Value);
        }

        public void SetInteractable(bool interactable)
        {
            this.button.interactable = interactable;
            this.arrowImage.color = StyleSheet.SelectColor(interactable);
            this.labelText.color = StyleSheet.SelectColor(interactable);
        }



        /// <summary>
        /// Checks the button's interactable flag, so a disabled section cannot be toggled by
        /// clicking the label either.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (button.interactable)
            {
                groupIsVissible.Value = !groupIsVissible.Value;
            }
        }

        private void updateArrow(bool state)
        {
            this.arrowImage.sprite = state ? onImg : offImg;
        }

        /// <summary>
        /// Creates the row in the panel's content, not under the header, and registers it in both
        /// the given group and this section's group. Panel SetInteractable and this section's
        /// visibility therefore both reach it. The row is indented by 14 and its label dimmed to
        /// 60% alpha.
        /// </summary>
        public RowWithLabel AddRowWithLabel(string name = "", string group = "main", IComponent item = null, string label = null, string tooltipText = null, bool showLabel = true, string extraInfo = null)
        {
            var row = panel.AddChild<RowWithLabel>(name, groups: new string[] { group, this.rolloutGroupName }).Init(item, label, tooltipText, showLabel, extraInfo);
            row.SetLeftOffset(14);

            var grayed = StyleSheet.Colors.normalColor;
            grayed.a = 0.6f;
            row.labelComponent.SetActiveColor(grayed);

            // A new row matches the section's current open or closed state.
            row.MainGO.SetActive(groupIsVissible.Value);

            // bottom bar
            bottomDiv?.transform.SetAsLastSibling();

            return row;
        }

    }
}

/*
 * Builds a clickable button on its own GameObject, showing an icon, a text label or both, with an
 * optional tooltip. Init sizes the object and creates a child Icon and/or Label. It then adds a
 * Button whose colour tint targets the icon image when there is one, or else the label background,
 * and connects the click to the callback. Pointer enter and exit recolour only the label text for
 * hover, and SetInteractable forwards the state to the children and to the Button.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

namespace VUI
{
    /// Icon with a callback. 
    public class IconButton : MonoBehaviour, IComponent, IPointerEnterHandler, IPointerExitHandler
    {
        // This property is used to group the gameobjects in folders
        public GameObject MainGO { get; private set;}

        internal Icon iconComponent;
        internal Label labelComponent;
        internal Image background;

        internal Button button;

        public IconButton Init(Action cb, string iconName = null, bool enabled = true, int size = 32, string label = null, string tooltipText = null)
        {
            MainGO = gameObject;

            RectTransform mainRect = MainGO.AddComponent<RectTransform>();
            // Rough text width: with fontSize 14 and "Open" (4 chars), 14*4/1.62 ≈ 34.6; without a
            // label the button is size wide.
            float width = label != null ? ((StyleSheet.fontSize * label.Length) / 1.62f) : size;
            mainRect.sizeDelta = new Vector2(width, size);

            if (iconName == null && label == null)
            {
                throw new System.Exception($"Button requires iconName or label. Both are null (Button: {gameObject.name})");
            }

            LayoutElement mainLayout = MainGO.AddComponent<LayoutElement>();
            // Minimum and preferred sizes are size in both directions; only a labelled button also
            // gets a flexible width and can widen.
            mainLayout.preferredWidth = size;
            mainLayout.preferredHeight = size;
            mainLayout.minWidth = size;
            mainLayout.minHeight= size;

            if (iconName != null)
            {
                iconComponent = ComponentFactory.Create<Icon>(MainGO, "Icon").Init(iconName, null, size);
                var iconComponentLayout = iconComponent.MainGO.AddComponent<LayoutElement>();
                iconComponentLayout.minWidth = size;
                iconComponentLayout.preferredWidth = size;
                iconComponentLayout.minHeight = size;
                iconComponentLayout.preferredHeight = size;
            }

            
            if (label != null) 
            {
                // The background image and outline exist only for labelled buttons; an icon-only
                // button has no background.
                background = MainGO.AddComponent<Image>();
                background.color = StyleSheet.buttonBackgroundColor;
                MainGO.AddComponent<Outline>().effectColor = StyleSheet.buttonBorderColor;
                labelComponent = ComponentFactory.Create<Label>(MainGO, "Label").Init(label, fontSize: StyleSheet.fontSize);
                // The label starts in the given interactable state; the icon is only updated
                // later, through SetInteractable.
                labelComponent.SetInteractable(enabled);

                HorizontalLayoutGroup layoutGroup = MainGO.AddComponent<HorizontalLayoutGroup>();
                layoutGroup.childForceExpandHeight = false;
                layoutGroup.childForceExpandWidth = false;
                layoutGroup.childAlignment = TextAnchor.MiddleCenter;
                layoutGroup.spacing = 10;
                // Padding of 10 left and right and 2 top and bottom around the icon and label.
                layoutGroup.padding = new RectOffset(10, 10, 2, 2);

                LayoutElement labelLayout = labelComponent.MainGO.AddComponent<LayoutElement>();
                labelLayout.minHeight = size;
                labelLayout.preferredHeight = size;
                labelLayout.minWidth = 10;

                mainLayout.flexibleWidth = 1;
            }
            button = MainGO.AddComponent<Button>();
            button.transition = UnityEngine.UI.Selectable.Transition.ColorTint;
            button.colors = StyleSheet.Colors;
            button.interactable = enabled;
            // When both an icon and a label exist, the icon is the tint target and the background
            // keeps its fixed colour.
            button.image = iconComponent != null ? iconComponent.icon : background;
            Navigation nav = button.navigation;
            // Navigation None keeps keyboard or gamepad navigation from moving the selection onto
            // this button.
            nav.mode = Navigation.Mode.None;
            button.navigation = nav;

            if (tooltipText != null)
            {
                Tooltip tooltip = MainGO.AddComponent<Tooltip>();
                tooltip.tolltipText = tooltipText;
            }
            // cb is called only at click time, through the lambda.
            button.onClick.AddListener(()=>cb());

            return this;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Only labelled buttons recolour on hover; the first flag passed to SelectColor marks
            // the hover state.
            if (labelComponent)
            {
                labelComponent.LabelText.color = StyleSheet.SelectColor(button.interactable, true, false);
            }
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            if (labelComponent)
            {
                labelComponent.LabelText.color = StyleSheet.SelectColor(button.interactable, false, false);
            }
        }

        public void SetInteractable(bool interactable)
        {
            if (iconComponent)
            {
                iconComponent.SetInteractable(interactable);
            }
            if (labelComponent)
            {
                labelComponent.SetInteractable(interactable);
            }

            // Children are updated first, then the Button, whose state is also what the hover
            // colours read.
            button.interactable = interactable;
        }
    }
}

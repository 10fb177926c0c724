/*
 * Builds a complete uGUI Dropdown at runtime on its own GameObject. It has a caption label, an
 * arrow icon, and an inactive template (viewport, content and one toggle item with background and
 * label) that the Dropdown clones to list the options. Init must be called before anything else:
 * it fills the options from the first entry of each row and binds the selected index both ways to
 * a UIParam<int>. User choices call param.SetValue, and param changes come back through
 * SetValueWithoutNotify so they don't echo into the param again. Per-option enabling goes through
 * a DropDownController on the same object, and SetInteractable greys out the whole control.
 */
using UnityEngine;
using UnityEngine.UI;
using selratia;
using System;


namespace VUI
{
    /// Single GameObject with a drop down menu (InputField). When you click it, the options appear.
    /// To set the options use Init()
    public class DropDown : MonoBehaviour, IComponent
    {

        // References to internal components.
        Dropdown dropdown;
        DropDownController dropDownController; // -> Interacts with the Dropdown (this.dropdown) component and enables / disables options.
        /// <summary>
        /// Kept so SetInteractable can recolour the arrow along with the caption.
        /// </summary>
        Image arrowImage;
        /// <summary>
        /// Caption text that the Dropdown fills with the label of the selected option;
        /// SetInteractable recolours it.
        /// </summary>
        Text labelText;
        public GameObject MainGO { get; private set;}

        /// Initializes a DropDown.
        /// Single action.
        /// @param options select list.
        ///                {{"Label for option 1", "Value of option 1"}, {"Label for option 2", "Value of option 2"}, ...}
        ///                if value is null "Label for option 1" will be taken
        /// @param param container that will be set to the value given by the user
        /// @param containerWidth minimum width that the drop down requires
        public DropDown Init(string[][] options, UIParam<int> param, int containerWidth = 100, int minHeight = 24)
        {
            // Setting up main go:
            // -------------------
            MainGO = gameObject;
            MainGO.transform.SetParent(this.gameObject.transform, false);
            // rect transform
            var rect = MainGO.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(100, minHeight);
            // Drop down
            dropdown = MainGO.AddComponent<Dropdown>();
            // Added to the same GameObject as the Dropdown; EnableOption and EnableAllOptions only
            // forward to it, so they need Init to have run first.
            dropDownController = MainGO.AddComponent<DropDownController>();
            // Image that stops the raycast in its range from hitting the scene. If it didn't exist rotating the camera while hovering this component would actually rotate the scene too.
            var dropdownImage = MainGO.AddComponent<Image>();
            dropdownImage.color = new Color(0, 0, 0, 0); // make the image transparent so we only stop raycast and don't show the image
            // --------------------

            // drop down label (the shown text):
            // ---------------------
            var dropdownLabelGO = new GameObject("Label");
            dropdownLabelGO.transform.SetParent(MainGO.transform, false);
            labelText = dropdownLabelGO.AddComponent<Text>();
            labelText.font = StyleSheet.Font;
            labelText.fontSize = StyleSheet.fontSize;
            labelText.text = "";
            labelText.alignment = TextAnchor.MiddleLeft;
            var dropdownLabelRectTransform = dropdownLabelGO.GetComponent<RectTransform>();
            dropdownLabelRectTransform.pivot = new Vector2(0.5f, 0.5f);
            dropdownLabelRectTransform.anchorMin = new Vector2(0, 0);
            dropdownLabelRectTransform.anchorMax = new Vector2(1, 1);
            dropdownLabelRectTransform.offsetMin = new Vector2(0, 0);
            dropdownLabelRectTransform.offsetMax = new Vector2(0, 0); // Uses offset instead of sizeDelta so it takes the whole drop down space (size will depend on how long the label text is).
            // ---------------------


            //Arrow
            // ----
            var arrowGO = new GameObject("Arrow");
            arrowGO.transform.SetParent(MainGO.transform, false);
            arrowImage = arrowGO.AddComponent<Image>();
            arrowImage.sprite = StyleSheet.LoadIcon("Dropdown_Arrow");
            var arrowImageRectTransform = arrowImage.GetComponent<RectTransform>();
            // The pivot is on the right edge and the anchors are at the right middle. The equal
            // offsets give a zero-size rect 4 units inside the right edge, and the 18x18 size then
            // grows leftward from that pivot. The arrow ends 4 units from the right border,
            // vertically centred.
            arrowImageRectTransform.pivot = new Vector2(1, 0.5f);
            arrowImageRectTransform.anchorMin = new Vector2(1, 0.5f);
            arrowImageRectTransform.anchorMax = new Vector2(1, 0.5f);
            arrowImageRectTransform.offsetMin = new Vector2(-4, 0);
            arrowImageRectTransform.offsetMax = new Vector2(-4, 0); // Uses offset to make it take the whole left space not to heavily depend on the size delta. As it has a fixed size it doesn't matter too much but because the dropdown label uses offset it's consistent.
            arrowImageRectTransform.sizeDelta = new Vector2(18, 18);
            // ---------------

            // template: GameObject added to the dropdown when it is clicked to show all the options:
            //---------------------
            var templateGO = new GameObject("Template");
            // The Dropdown clones this template each time the list opens, so the original is kept
            // inactive and never shown itself.
            templateGO.SetActive(false); // enabled when showing dropdown options
            templateGO.transform.SetParent(MainGO.transform, false);
            var templateRectTransform = templateGO.AddComponent<RectTransform>();
            // Pivot and anchors at the top let the list hang from the control's top edge and
            // stretch to the control's full width.
            templateRectTransform.pivot = new Vector2(0, 1);
            templateRectTransform.anchorMin = new Vector2(0, 1);
            templateRectTransform.anchorMax = new Vector2(1, 1);
            templateRectTransform.offsetMin = new Vector2(0, 0);
            templateRectTransform.offsetMax = new Vector2(0, -minHeight); // It notifies below using the top as pivot (template.y = (pivotY=1) * (sizeDeltaY = minHeight))
                                                                               // The scroll area.
            var viewportGO = new GameObject("Viewport");
            viewportGO.transform.SetParent(templateGO.transform, false);
            var viewportRectTransform = viewportGO.AddComponent<RectTransform>();
            viewportRectTransform.pivot = new Vector2(0, 1);
            viewportRectTransform.anchorMin = new Vector2(0, 1);
            viewportRectTransform.anchorMax = new Vector2(1, 1);
            viewportRectTransform.offsetMin = new Vector2(0, 0);
            viewportRectTransform.offsetMax = new Vector2(0, 0);

            var contentGO = new GameObject("Content");
            contentGO.transform.SetParent(viewportGO.transform, false);
            var contentRectTransform = contentGO.AddComponent<RectTransform>();
            contentRectTransform.pivot = new Vector2(0, 1);
            contentRectTransform.anchorMin = new Vector2(0, 1);
            contentRectTransform.anchorMax = new Vector2(1, 1);
            contentRectTransform.offsetMin = new Vector2(0, 0);
            contentRectTransform.offsetMax = new Vector2(0, 0);

            // Dropdown Item
            var itemGO = new GameObject("Item");
            itemGO.transform.SetParent(contentGO.transform, false);
            var itemToggle = itemGO.AddComponent<Toggle>();
            var itemRectTransform = itemGO.GetComponent<RectTransform>();
            itemRectTransform.pivot = new Vector2(0, 1);
            itemRectTransform.anchorMin = new Vector2(0, 1);
            itemRectTransform.anchorMax = new Vector2(1, 1);
            itemRectTransform.offsetMin = new Vector2(0, 0);
            itemRectTransform.offsetMax = new Vector2(0, 0);
            // Set after the offsets, so it fixes the row height while the width still follows the
            // stretch anchors; with the default minHeight of 24 each row is 30 units high.
            itemRectTransform.sizeDelta = new Vector2(0, minHeight + 6);


            // Dropdown Item Background
            var itemBackgroundGO = new GameObject("Item Background");
            itemBackgroundGO.transform.SetParent(itemGO.transform, false);
            var itemBackground = itemBackgroundGO.AddComponent<Image>();
            // Dark grey row background; the Toggle's colour tint is applied to this image, since
            // it is the targetGraphic set below.
            itemBackground.color = new Color(0.25f, 0.25f, 0.25f, 1.0f);
            var itemBackgroundRectTransform = itemBackgroundGO.GetComponent<RectTransform>();
            itemBackgroundRectTransform.pivot = new Vector2(0.5f, 0.5f);
            itemBackgroundRectTransform.anchorMin = new Vector2(0, 0);
            itemBackgroundRectTransform.anchorMax = new Vector2(1, 1);
            itemBackgroundRectTransform.offsetMin = new Vector2(0, 0);
            itemBackgroundRectTransform.offsetMax = new Vector2(0, 0);

            // Dropdown Item Text. It's an item because it's like a Toggle where you can see from the editor.
            var itemTextGO = new GameObject("Item Label");
            itemTextGO.transform.SetParent(itemGO.transform, false);
            var itemTextText = itemTextGO.AddComponent<Text>();
            itemTextText.font = StyleSheet.Font;
            itemTextText.fontSize = StyleSheet.fontSize;
            itemTextText.text = "";
            itemTextText.alignment = TextAnchor.MiddleLeft;
            var itemTextRectTransform = itemTextGO.GetComponent<RectTransform>();
            itemTextRectTransform.pivot = new Vector2(0.5f, 0.5f);
            itemTextRectTransform.anchorMin = new Vector2(0, 0);
            itemTextRectTransform.anchorMax = new Vector2(1, 1);
            // The 4-unit left offset insets each option label from the row's left edge.
            itemTextRectTransform.offsetMin = new Vector2(4, 0);
            itemTextRectTransform.offsetMax = new Vector2(0, 0); // Offset because otherwise the left offset wouldn't fit the options that are centric. If you want to see it make min and max 0.5.

            // Dropdown component of the main go that holds all the params
            dropdown.captionText = labelText;
            dropdown.itemText = itemTextText;
            dropdown.template = templateRectTransform;
            itemToggle.targetGraphic = itemBackground;
            ColorBlock itemColorBlocks = ColorBlock.defaultColorBlock;
            Color darkerWhite = new Color(0.8f, 0.8f, 0.8f, 1.0f);
            // The tint multiplies the dark background, so a hovered or selected row becomes
            // slightly darker still.
            itemColorBlocks.highlightedColor = darkerWhite;
            itemColorBlocks.selectedColor = darkerWhite;
            // ColorBlock and Color are structs, so the value is copied, changed and written back.
            // Forcing alpha to 1 keeps options disabled through the controller fully opaque
            // instead of faded.
            var c = itemColorBlocks.disabledColor;
            c.a = 1.0f;
            itemColorBlocks.disabledColor = c;
            itemToggle.colors = itemColorBlocks;


            // Layout for the main go
            LayoutElement layout = MainGO.AddComponent<LayoutElement>();
            // flexibleWidth 1 lets a parent layout group widen the control beyond minWidth to fill
            // spare space.
            layout.minWidth = containerWidth;
            layout.minHeight = minHeight;
            layout.flexibleWidth = 1;





            // Add selection list options to the drop down with an action that updates param
            foreach (var o in options)
            {
                // Only o[0], the label, is used; the param stores the option's index, not o[1]. An
                // empty options array leaves the list empty.
                dropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData()
                {
                    text = o[0] // Dropdown component label option text
                });
            }
            // Link the dropdown component onvaluechanged to this component with the param
            dropdown.onValueChanged.AddListener((int a) => param.SetValue(dropdown.value));
            param.OnChange += dropdown.SetValueWithoutNotify;
            dropdown.value = param.GetValue(); // Select init param. As UI scripts won't be generated when the page is built, onchange.invoke will fail.



            return this;
        }

        public void SetInteractable(bool interactable)
        {
            dropdown.interactable = interactable;
            // Hover and pressed flags are passed as false, so only the enabled or disabled colour
            // is chosen.
            arrowImage.color = StyleSheet.SelectColor(interactable, false, false);
            labelText.color = StyleSheet.SelectColor(interactable, false, false);
        }

        /// Enable/Diable one option in the selection list of the dropdown.
        /// Note that the option is disabled just when th selection list is shown.
        /// @param index the position of the option in the list or -1 for displaying the active option.
        ///                  In that case the value in the param by default is -1.
        /// @param on true for interactable, false for not interactable.
        public void EnableOption(int index, bool enable)
        {
            // Both methods only forward to the controller added in Init, so they depend on it for
            // their effect.
            dropDownController.EnableOption(index, enable);
        }

        /// Enables/Disables all the options in the selection list except the last selected option
        public void EnableAllOptions(bool enable)
        {
            dropDownController.EnableAllOptions(enable);
        }
    }
}

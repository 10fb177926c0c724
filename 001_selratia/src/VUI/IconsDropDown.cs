/*
 * Builds an icon picker. One IconButton shows the current choice with a small arrow badge, and
 * clicking it shows or hides a vertical list of option buttons below it. Picking an option closes
 * the list, puts that icon on the main button, hides that option from the list and writes its
 * index into the shared UIParam<int>. Changes made to that param elsewhere update the main icon
 * the same way. Update closes an open list on any left click outside it. Init must run first,
 * since it creates every child object the other methods use.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace VUI
{
    public class IconsDropDown : MonoBehaviour, IComponent
    {
        public GameObject MainGO { get; private set; }
        /// <summary>
        /// Holds the option entries. Its active state is the list's open or closed state:
        /// ToggleDropdownOptionsVisibility flips it and Update reads it.
        /// </summary>
        GameObject optionsGo;
        IconButton mainIcon;

        /// <summary>
        /// Each itemNames row holds an icon name at [0] and the option's tooltip at [1].
        /// defaultItem must index a row, or the array access throws. Returning this lets the call
        /// chain directly off ComponentFactory.Create.
        /// </summary>
        public IconsDropDown Init(
          string name,
          string[][] itemNames,
          UIParam<int> param,
          int defaultItem = 0,
          int selectedItemSize = 32,
          int optionSize = 32,
          int paddinTop = 38,
          string tooltipText = null)
        {
            MainGO = gameObject;
            // Reserves at least selectedItemSize in both directions in a parent layout, so the
            // picker is never squeezed below its button size.
            LayoutElement layoutElement = MainGO.AddComponent<LayoutElement>();
            layoutElement.minWidth = selectedItemSize;
            layoutElement.minHeight = selectedItemSize;

            mainIcon = ComponentFactory.Create<IconButton>(MainGO, "Button")
          .Init(ToggleDropdownOptionsVisibility, "arrow", true, selectedItemSize, null, tooltipText);

            GameObject arrow = ComponentFactory.Create<Icon>(MainGO, "Arrow").Init("arrow", null, 8).MainGO;
            arrow.transform.SetParent(mainIcon.transform, false);
            // Lets clicks on the arrow fall through to the button underneath instead of being
            // caught by the arrow's own Image.
            arrow.GetComponent<Image>().raycastTarget = false;

            // Set the anchor and pivot to bottom-right
            var rectTransform = arrow.GetComponent<RectTransform>();
            rectTransform.pivot = new Vector2(1, 0);
            rectTransform.anchorMin = new Vector2(1, 0);
            rectTransform.anchorMax = new Vector2(1, 0);

            // Set the offset (this will move it a bit to the center)
            rectTransform.offsetMin = new Vector2(0, -4);
            // The two offsets only fix the anchored position at (4, -4). The 6x6 sizeDelta set
            // next keeps that position, so the arrow's bottom-right corner sits 4 units right of
            // and 4 units below the button's bottom-right corner.
            rectTransform.offsetMax = new Vector2(4, -4);

            // Set the dimensions
            rectTransform.sizeDelta = new Vector2(6, 6);

            LayoutElement layoutElement2 = arrow.AddComponent<LayoutElement>();
            // Excludes the arrow from any layout group on its parent, so that group does not
            // override the manual placement above.
            layoutElement2.ignoreLayout = true;


            // The list hangs from the main button's top-left corner as a zero-size rect. With the
            // pivot at the top, the layout group below stacks options downward from there. The top
            // padding (paddinTop, 38 by default against a 32-unit button) pushes the first option
            // just below the button.
            optionsGo = new GameObject("Options");
            optionsGo.transform.SetParent(mainIcon.transform, false);
            var optionsRect = optionsGo.AddComponent<RectTransform>();
            optionsRect.pivot = new Vector2(0, 1);
            optionsRect.anchorMin = new Vector2(0, 1);
            optionsRect.anchorMax = new Vector2(0, 1);
            optionsRect.offsetMin = new Vector2(0, 0);
            optionsRect.offsetMax = new Vector2(0, 0);
            optionsRect.sizeDelta = new Vector2(0, 0);
            optionsGo.SetActive(false);

            mainIcon.iconComponent.icon.sprite = StyleSheet.LoadIcon(itemNames[defaultItem][0]);

            VerticalLayoutGroup verticalLayoutGroup = optionsGo.AddComponent<VerticalLayoutGroup>();
            verticalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
            // With child control and force-expand off, each option keeps the optionSize square
            // that AddOption gives it.
            verticalLayoutGroup.childControlHeight = false;
            verticalLayoutGroup.childControlWidth = false;
            verticalLayoutGroup.childScaleHeight = false;
            verticalLayoutGroup.childScaleWidth = false;
            verticalLayoutGroup.childForceExpandHeight = false;
            verticalLayoutGroup.childForceExpandWidth = false;
            verticalLayoutGroup.padding.top = paddinTop;

            // Sprites are loaded once here, so the OnChange handler can map an index straight to
            // its icon.
            Sprite[] icons = new Sprite[itemNames.Length];
            for (int index = 0; index < itemNames.Length; ++index)
            {
                icons[index] = StyleSheet.LoadIcon(itemNames[index][0]);
                AddOption(itemNames[index], param, index, optionSize);
            }


            if (param != null)
            {
                param.OnChange += (System.Action<int>)(newValue =>
                {
                    // An index outside the item range is ignored and leaves the main icon and the
                    // list as they were.
                    if (newValue >= 0 && newValue < icons.Length)
                    {
                        mainIcon.iconComponent.icon.sprite = icons[newValue];
                        HideSelectedDropdownOption();
                    }
                });
            }


            // Hides the default item's own entry, since that item is already shown on the main
            // button.
            HideSelectedDropdownOption();

            return this;
        }
        /// <summary>
        /// Only the main button is switched; the option buttons keep their own state.
        /// </summary>
        public void SetInteractable(bool interactable)
        {
            mainIcon.SetInteractable(interactable);
        }

        /// <summary>
        /// Creates one list entry: a square background in the panel colour that holds an IconButton
        /// with name[1] as its tooltip. index is the value written to param when this entry is
        /// picked.
        /// </summary>
        private GameObject AddOption(String[] name, UIParam<int> param, int index, int size = 32)
        {
            GameObject option = new GameObject(name[0] + "_background");
            Image optionImg = option.AddComponent<Image>();
            optionImg.color = StyleSheet.panelBackgroundColor;

            RectTransform rt = option.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(size, size);

            option.transform.SetParent(optionsGo.transform, false);

            // Note that here are necessary some other things to hapen so that
            // in the background of the select are no elements that are overlapping.
            // The mainIcon visual needs to be updated and the remaining options
            // need visualization back on

            Action buttonClick = (Action)(() =>
            {
                // An option can only be clicked while the list is open, so this toggle closes it.
                // Running the hide step after the sprite change hides the newly picked entry and
                // shows the previous one again. The index is published last. If SetValue raises
                // OnChange, the handler from Init repeats the same sprite and hide update.
                ToggleDropdownOptionsVisibility();
                mainIcon.iconComponent.icon.sprite = StyleSheet.LoadIcon(name[0]);
                HideSelectedDropdownOption();
                param?.SetValue(index);
            });

            GameObject go =
          ComponentFactory.Create<IconButton>(option, "Button")
            .Init(buttonClick, name[0], true, size, null, name[1])
            .MainGO;

            return option;
        }

        private void ToggleDropdownOptionsVisibility()
        {
            optionsGo.SetActive(!optionsGo.activeSelf);
        }

        private void HideSelectedDropdownOption()
        {
            // Matching is by sprite name, so every entry whose icon has the main icon's name is
            // hidden and all others are shown.
            string selectedName = mainIcon.iconComponent.icon.sprite.name;

            // Iterate through all options and hide the one with the selected name
            foreach (Transform option in optionsGo.transform)
            {
                // Each child is a background created by AddOption, so its IconButton is found one
                // level down.
                IconButton iconButton = option.GetComponentInChildren<IconButton>();

                if (iconButton.iconComponent.icon.sprite.name == selectedName)
                {
                    option.gameObject.SetActive(false);
                }
                else
                {
                    option.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Runs every frame but acts only on a left click while the list is open.
        /// </summary>
        private void Update()
        {
            // Check if the left mouse button (0) has been clicked
            if (Input.GetMouseButtonDown(0) && optionsGo.activeSelf)
            {
                PointerEventData eventData = new PointerEventData(EventSystem.current);
                eventData.position = Input.mousePosition;

                var results = new List<RaycastResult>();
                // Collects every UI element under the cursor. The click counts as inside when any
                // hit is the main button (which also holds the options container) or one of its
                // descendants; IsChildOf also matches the transform itself.
                EventSystem.current.RaycastAll(eventData, results);

                bool hasHit = false;
                foreach(RaycastResult result in results)
                {
                    if (result.gameObject.transform.IsChildOf(mainIcon.transform))
                    {
                        hasHit = true;
                        break;
                    }
                }

                if (!hasHit)
                {
                    optionsGo.SetActive(false);
                }
            }
        }
    }
}

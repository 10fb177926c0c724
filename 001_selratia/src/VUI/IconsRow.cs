/*
 * Lays out components left to right, 10 units apart and aligned middle-left. It keeps a list of
 * the components added through AddItem so that SetInteractable can pass the flag to each of them.
 * Separators are plain images and are not in that list, so they never change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VUI
{
    public class IconsRow : MonoBehaviour, IComponent
    {
        public GameObject MainGO { get; private set; }

        private List<IComponent> children = new List<IComponent>();

        public IconsRow Init()
        {
            MainGO = gameObject;
            // Stretches to fill the parent and pivots at the top-left corner.
            RectTransform r = MainGO.AddComponent<RectTransform>();
            r.anchorMin = new Vector2(0, 0);
            r.anchorMax = new Vector2(1, 1);
            r.pivot = new Vector2(0, 1);
            r.offsetMin = new Vector2(0, 0);
            r.offsetMax = new Vector2(0, 0);
            HorizontalLayoutGroup horizontalLayoutGroup = MainGO.AddComponent<HorizontalLayoutGroup>();
            // With force-expand off, each child keeps its own preferred size instead of sharing
            // out the row's spare space.
            horizontalLayoutGroup.childForceExpandHeight = false;
            horizontalLayoutGroup.childForceExpandWidth = false;
            horizontalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
            horizontalLayoutGroup.spacing = 10;
            return this;
        }

        public void SetInteractable(bool interactable)
        {
            foreach (IComponent c in children)
            {
                c.SetInteractable(interactable);
            }
        }

        /// <summary>
        /// The item becomes the row's last child, so the layout group places it after the items
        /// already added.
        /// </summary>
        public T AddItem<T>(string name = "Item") where T : MonoBehaviour, IComponent
        {
            T item = ComponentFactory.Create<T>(MainGO, name);
            children.Add(item);
            return item;
        }

        /// <summary>
        /// Draws a 4x4 white square at 40% opacity. The LayoutElement minimum stops the row from
        /// shrinking it to nothing.
        /// </summary>
        public void AddSeparator() {
            GameObject separator = new GameObject("separator");

            LayoutElement layoutElement = separator.AddComponent<LayoutElement>();
            layoutElement.minWidth = 4;
            layoutElement.minHeight = 4;

            separator.transform.SetParent(MainGO.transform, false);
            separator.transform.localScale = Vector3.one;

            Image iconImage = separator.AddComponent<Image>();
            iconImage.color = new Color(1, 1, 1, 0.4f);

            RectTransform rt = separator.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(4, 4);
        }
    }
}

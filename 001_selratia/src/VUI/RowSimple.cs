/*
 * A horizontal row 20 units tall that creates components inside itself through ComponentFactory,
 * lays them out left to right with 8-unit spacing, and passes SetInteractable on to each of them;
 * Init must run before AddItem, which parents to MainGO.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VUI
{
    public class RowSimple : MonoBehaviour, IComponent
    {
        public GameObject MainGO { get; private set; }
        /// <summary>
        /// Only items made through AddItem are tracked; other children of the row get no
        /// SetInteractable.
        /// </summary>
        List<IComponent> children = new List<IComponent>();

        public RowSimple Init()
        {
            MainGO = gameObject;
            var go = MainGO;

            var rect = go.AddComponent<RectTransform>();
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = new Vector2(1, 1);
            rect.pivot = new Vector2(0, 1);
            rect.offsetMin = new Vector2(0f, 0);
            rect.offsetMax = new Vector2(0, 20);

            var layout = go.AddComponent<HorizontalLayoutGroup>();
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;
            layout.childAlignment = TextAnchor.MiddleLeft;
            layout.spacing = 8;

            return this;
        }

        public void SetInteractable(bool interactable)
        {
            foreach (var o in children)
            {
                o.SetInteractable(interactable);
            }
        }

        public T AddItem<T>(string name = "Item") where T : MonoBehaviour, IComponent
        {
            var item = ComponentFactory.Create<T>(MainGO, name);
            children.Add(item);

            return item;
        }
    }
}

/*
 * Lays out a labelled row from left to right with 4-unit spacing: an optional hidden info icon, an
 * optional label with a tooltip, and then the given component moved in as the last child.
 * SetInteractable passes through to whichever of these parts exist. ShowExtraInfo reveals the icon
 * and narrows the label column to make room for it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VUI
{
    public class RowWithLabel : MonoBehaviour, IComponent
    {
        public GameObject MainGO { get; private set; }
        IComponent childComponent;

        public Label labelComponent;        // mark it public, because it could be hidden by default and we need to access it
        Icon infoIcon;

        public RowWithLabel Init(IComponent item, string label = null, string tooltip = null, bool showLabel = true, string extraInfo = null)
        {
            this.childComponent = item;

            MainGO = gameObject;

            var rect = MainGO.AddComponent<RectTransform>();
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = new Vector2(1, 1);
            rect.pivot = new Vector2(0, 1);
            rect.offsetMin = new Vector2(0f, 0);
            rect.offsetMax = new Vector2(0, 32);

            var layout = MainGO.AddComponent<HorizontalLayoutGroup>();
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;
            layout.childAlignment = TextAnchor.MiddleLeft;
            layout.spacing = 4;

            if (extraInfo != null)
            {
                // The icon is created hidden; only ShowExtraInfo reveals it.
                infoIcon = ComponentFactory.Create<Icon>(MainGO, "Icon").Init("info_filled", extraInfo, 16);
                infoIcon.MainGO.SetActive(false);

                var sizeSetter = infoIcon.MainGO.AddComponent<LayoutElement>();
                sizeSetter.preferredWidth = 16;
                sizeSetter.preferredHeight = 16;
            }

            if (showLabel)
            {
                // names of the tooltips should be equal to the labels
                labelComponent = ComponentFactory.Create<Label>(MainGO, "Label").Init(label ?? this.gameObject.name);
                var goLabel = labelComponent.MainGO;

                var sizeDelta = new Vector2(100, 16);
                var sizeSetter = goLabel.AddComponent<LayoutElement>();
                // 100 * 2 + 32 = 232 gives every label the same minimum width, so items start at
                // the same x in rows without a visible icon.
                sizeSetter.minWidth = sizeDelta[0] * 2 + 32; // (atleast) two column width + desired margin

                if (tooltip == null)
                {
                    tooltip = label;
                }
                goLabel.AddComponent<Tooltip>().tolltipText = tooltip;
            }

            // The item must already exist. It is moved in as the last child, with its local layout
            // kept because worldPositionStays is false.
            item.MainGO.transform.SetParent(MainGO.transform, false);

            return this;
        }

        public void SetInteractable(bool interactable)
        {
            infoIcon?.SetInteractable(interactable);
            labelComponent?.SetInteractable(interactable);
            childComponent.SetInteractable(interactable);
        }

        public void ShowExtraInfo()
        {
            infoIcon?.MainGO.SetActive(true);

            if (labelComponent)
            {
                // 212 is 232 minus 20, the 16-wide icon plus 4 spacing now shown before the label,
                // so the row keeps the same total width in front of the item.
                labelComponent.MainGO.GetComponent<LayoutElement>().minWidth = 100 * 2 + 12; // (atleast) two column width + desired margin
            }
        }

        public void SetLeftOffset(int offset)
        {
            // Rollout uses this for its 14-unit indent.
            MainGO.GetComponent<HorizontalLayoutGroup>().padding.left = offset;
        }

    }
}

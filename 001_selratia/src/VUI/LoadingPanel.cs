/*
 * Builds a panel that fills its parent, with a centred caption above a progress bar, stacked
 * vertically with 12 units between them. The bar takes the public Progress value as its param on a
 * 0–100 scale, so callers report loading progress by setting Progress. SetText replaces the
 * caption, and ShowProgressBar shows or hides the bar.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace VUI
{
    public class LoadingPanel : MonoBehaviour, IComponent
    {
        public UIParam<float> Progress = new UIParam<float>(10.7f);

        public GameObject MainGO { get; private set; }

        private Label loadingText;
        private ProgressBar progressBar;

        public LoadingPanel Init()
        {
            MainGO = gameObject;
            Image image = MainGO.AddComponent<Image>();
            image.color = StyleSheet.panelBackgroundColor;

            // Set padding
            RectTransform r = MainGO.GetComponent<RectTransform>();
            // As the first sibling, the panel is drawn before, and so behind, the other children
            // of its parent.
            r.SetSiblingIndex(0); // To account for the fact that the VUI is rendering to the canvas
            r.pivot = new Vector2(0, 1); // Start creating from top down
            r.anchorMin = new Vector2(0, 0);
            r.anchorMax = new Vector2(1, 1);
            r.offsetMin = new Vector2(0, 0);
            r.offsetMax = new Vector2(0, 0);

            VerticalLayoutGroup verticalLayoutGroup = MainGO.AddComponent<VerticalLayoutGroup>();
            verticalLayoutGroup.padding.top = 12;
            verticalLayoutGroup.padding.bottom = 12;
            // The 100-unit side padding keeps the caption and the bar away from the panel's edges.
            // With childControlWidth on and force-expand off, each child gets its preferred width
            // rather than the full span.
            verticalLayoutGroup.padding.left = 100;
            verticalLayoutGroup.padding.right = 100;
            verticalLayoutGroup.spacing = 12;
            verticalLayoutGroup.childForceExpandWidth = false;
            verticalLayoutGroup.childForceExpandHeight = false;
            verticalLayoutGroup.childControlWidth = true;
            verticalLayoutGroup.childControlHeight = true;
            verticalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;

            loadingText = ComponentFactory.Create<Label>(MainGO, "LoadingSceneText")
                .Init("Loading scene...", fontSize: 20, alignment: TextAnchor.MiddleCenter);

            progressBar = ComponentFactory.Create<ProgressBar>(MainGO, "ProgressBar")
                .Init(Progress, maxValue: 100);

            return this;
        }

        public void SetInteractable(bool interactable)
        {
            loadingText.SetInteractable(interactable);
            progressBar.SetInteractable(interactable);
        }

        public void SetText(string text) {
            loadingText.LabelText.text = text;
        }

        /// <summary>
        /// A layout group skips inactive children, so hiding the bar leaves the caption centred on
        /// its own.
        /// </summary>
        internal void ShowProgressBar(bool active)
        {
            progressBar.MainGO.SetActive(active);
        }
    }
}

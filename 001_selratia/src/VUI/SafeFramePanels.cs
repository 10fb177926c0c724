/*
 * Covers the screen area outside the camera's pixel rectangle with two black image panels. The
 * panels are shown only while the camera controller's viewport fit type is anything other than
 * FullScreen. Init builds a full-stretch container and the two panels, subscribes to fit-type
 * changes and sets the initial visibility. SetInteractable then sizes the panels from
 * getPanelsRect each time they are shown; only sizes are computed, and placement comes from the
 * corner anchors. Update counter-scales the panels against the container's world scale so their
 * sizes stay in screen pixels.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VUI
{
    public class SafeFramePanels : MonoBehaviour, IComponent
    {
        private CameraController camControler;
        private Camera cam;
        private Color color = Color.black;
        /// <summary>
        /// Starts at zero so the first Update always applies the counter-scale; comparing against
        /// it skips the work on frames where the scale is unchanged.
        /// </summary>
        private Vector3 oldScaleFactor = new Vector3(0f, 0f, 0f);

        public GameObject MainGO { get; private set; }
        public GameObject firstPanel { get; private set; }
        public GameObject secondPanel { get; private set; }

        public SafeFramePanels Init(
            CameraController cameraControler, Camera camera)
        {

            camControler = cameraControler;
            cam = camera;

            cameraControler.ViewportFit.OnChange += onChangeViewportFitType;

            MainGO = gameObject;
            // Index 0 puts the container first among its siblings, so it is drawn beneath them.
            MainGO.transform.SetSiblingIndex(0);

            RectTransform mainRect = MainGO.AddComponent<RectTransform>();
            mainRect.anchorMin = new Vector2(0, 0);
            mainRect.anchorMax = new Vector2(1, 1);
            mainRect.SetLeft(0);
            mainRect.SetRight(0);
            mainRect.SetTop(0);
            mainRect.SetBottom(0);

            firstPanel = new GameObject(MainGO.name + "_firstPanel");
            firstPanel.transform.SetParent(MainGO.transform);
            firstPanel.AddComponent<RectTransform>();
            firstPanel.AddComponent<Image>().color = color;
            RectTransform rectT1 = firstPanel.GetComponent<RectTransform>();
            // Anchored and pivoted at the top-left corner, so any size it gets grows right and
            // down from there; this makes it either the left bar or the top bar.
            rectT1.anchorMin = new Vector2(0, 1);
            rectT1.anchorMax = new Vector2(0, 1);
            rectT1.pivot = new Vector2(0, 1);
            rectT1.anchoredPosition = new Vector2(0, 0);
            rectT1.localScale = new Vector3(1, 1, 1);

            secondPanel = new GameObject(MainGO.name + "_secondPanel");
            secondPanel.transform.SetParent(MainGO.transform);
            secondPanel.AddComponent<RectTransform>();
            secondPanel.AddComponent<Image>().color = color;
            RectTransform rectT2 = secondPanel.GetComponent<RectTransform>();
            // Anchored and pivoted at the bottom-right corner, so it grows left and up; this makes
            // it either the right bar or the bottom bar.
            rectT2.anchorMin = new Vector2(1, 0);
            rectT2.anchorMax = new Vector2(1, 0);
            rectT2.pivot = new Vector2(1, 0);
            rectT2.anchoredPosition = new Vector2(0, 0);
            rectT2.localScale = new Vector3(1, 1, 1);

            // Must stay last in Init, because it reads both panels and the camera fields set
            // above.
            SetInteractable(camControler.ViewportFit.Value != CameraController.ViewportFitType.FullScreen);
            return this;
        }

        private (Rect, Rect) getPanelsRect()
        {
            Rect leftPanelRect;
            Rect rightPanelRect;

            // These are the height-to-width ratios of the camera and the screen. A larger camera
            // ratio means the camera is narrower than the screen, so the bars go at the sides.
            float wScale = (float)cam.pixelHeight / cam.pixelWidth;
            float hScale = (float)Screen.height / Screen.width;

            if (wScale > hScale)
            {
                // Example: a 1920x1080 screen (0.5625) with a 1440x1080 camera (0.75) takes this
                // branch, giving bars (1920 - 1440) / 2 = 240 px wide and 1080 px tall.
                float panelSize = (Screen.width - cam.pixelWidth) / 2f;

                leftPanelRect = new Rect(0, 0, panelSize, Screen.height);
                rightPanelRect = new Rect(Screen.width - panelSize, 0, panelSize, Screen.height);
            }
            else
            {
                float panelSize = (Screen.height - cam.pixelHeight) / 2f;

                // In this branch, left and right mean the top and bottom bars. A 1920x800 camera
                // on a 1920x1080 screen gives two bars of 1920 x 140.
                leftPanelRect = new Rect(0, 0, Screen.width, panelSize);
                rightPanelRect = new Rect(0, Screen.height - panelSize, Screen.width, panelSize);
            }

            return (leftPanelRect, rightPanelRect);
        }

        private void onChangeViewportFitType(CameraController.ViewportFitType fitType)
        {
            SetInteractable(fitType != CameraController.ViewportFitType.FullScreen);
        }

        public void updatePanelsSize()
        {
            (var leftPanelRect, var rightPanelRect) = getPanelsRect();

            RectTransform rectT1 = firstPanel.GetComponent<RectTransform>();
            RectTransform rectT2 = secondPanel.GetComponent<RectTransform>();

            // Only the sizes are used; the rect positions are ignored because the anchors set in
            // Init already place each panel in its corner.
            rectT1.sizeDelta = leftPanelRect.size;
            rectT2.sizeDelta = rightPanelRect.size;
        }

        public void SetInteractable(bool interactable)
        {
            // Sizes are recalculated only when the panels are shown here or when updatePanelsSize
            // is called, not every frame.
            if (interactable)
            {
                updatePanelsSize();
            }

            firstPanel.SetActive(interactable);
            secondPanel.SetActive(interactable);
        }

        /// <summary>
        /// Reads firstPanel and secondPanel, so Init must have run before this component's first
        /// Update.
        /// </summary>
        void Update()
        {
            if (oldScaleFactor != transform.lossyScale)
            {
                // The inverse of the container's world scale keeps a sizeDelta given in screen
                // pixels at that many pixels on screen; for example, a lossy scale of 0.5 gives a
                // local scale of 2.
                firstPanel.transform.localScale = new Vector3(1f / transform.lossyScale.x, 1f / transform.lossyScale.y, 1f / transform.lossyScale.z);
                secondPanel.transform.localScale = new Vector3(1f / transform.lossyScale.x, 1f / transform.lossyScale.y, 1f / transform.lossyScale.z);
                oldScaleFactor = transform.lossyScale;
            }
        }

        void OnDestroy()
        {
            if (camControler != null)
            {
                camControler.ViewportFit.OnChange -= onChangeViewportFitType;
            }
        }

    }
}

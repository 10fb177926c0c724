/*
 * An IconToggle fixed at the top centre of the canvas, just below the toolbar. Flipping it sets
 * isVisibleUI, whose change handler hides panels and shows or hides the toolbar, frame counter and
 * status through the UIController found on the object named "UI". The same handler moves the
 * toggle by the toolbar height so it stays at the toolbar edge. Every frame, Update shows the
 * toggle's image only when active is true and the mouse is within a band at the top of the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace VUI
{
    /// Toggle to set some panels active / inactive.
    public class HideUIToggle : IconToggle
    {
        private RectTransform rectTransform;
        private UIController uiController;
        /// Active to show UI set with showOrHideToggleForHideUiIfNecessary()
        public bool active { get; set; }

        /// Initializes the HideUIToggle.
        public HideUIToggle Init()
        {

            // isVisibleUI is created by its field initializer, so it already exists when it is
            // passed to the base Init here.
            Init(false, "HideUI", isVisibleUI, null, true, true, 32, "Show/Hide the toolbar (F12)", "Show/Hide the toolbar (F12)");
            active = true;
            rectTransform = MainGO.GetComponent<RectTransform>();
            rectTransform.anchorMin = new Vector2(0.5f, 1f);
            rectTransform.anchorMax = new Vector2(0.5f, 1f);
            rectTransform.pivot = new Vector2(0.5f, 0.5f);

            uiController = GameObject.Find("UI").GetComponent<UIController>();
            float toolbarHeight = uiController.toolbar.GetComponent<RectTransform>().sizeDelta.y;
            float toggleSize = 20.0f;
            // With a toolbar 40 units high, yPos is 10 + 40 = 50, so the toggle's centre sits 50
            // units below the top edge, just under the toolbar.
            float yPos = toggleSize / 2 + toolbarHeight;
            rectTransform.anchoredPosition = new Vector2(0, -yPos);
            rectTransform.sizeDelta = new Vector2(toggleSize, toggleSize);
			
			
			// Shadow component for the toggle component
			var shadow = MainGO.AddComponent<Shadow>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.4f);
            shadow.effectDistance = new Vector2(0f,-2f);
			
            // Subscribed after the starting position is set, so each later move starts from that
            // position.
            isVisibleUI.OnChange += showOrHideUI;
            return this;
        }

        void showOrHideUI(bool show)
        {
            // Panels are hidden on every change, whether the UI is being shown or hidden.
            uiController.hidePanels();
            uiController.showOrHideToolbar(show);
            uiController.showOrHideFPSCounter(show);
            uiController.showOrHideStatus(show);

            RectTransform rect = MainGO.GetComponent<RectTransform>();
            float toolbarHeight = uiController.toolbar.GetComponent<RectTransform>().sizeDelta.y;
            Vector2 position = rect.anchoredPosition;
            // With a 40-unit toolbar, hiding moves the toggle from y = -50 to -10 (up to the top
            // edge), and showing moves it back down to -50.
            if (show)
            {
                position.Set(position.x, position.y - toolbarHeight);
            }
            else
            {
                position.Set(position.x, position.y + toolbarHeight);
            }

            rect.anchoredPosition = position;
        }

        /// <summary>
        /// Starts as true, matching the starting layout where the toolbar is shown.
        /// </summary>
        public UIParam<bool> isVisibleUI = new UIParam<bool>(true);

        /// Shows the toggle only while the mouse is near the top of the screen.
        void Update()
        {
            showOrHideToggleForHideUiIfNecessary(Mouse.current.position.ReadValue().y);
        }

        /// Show or hide explicitly the toggle to show/hide UI based if mouse is on its top screen zone.
        /// @param verticalScreenPositionMouse Screen is in pixels.
        public void showOrHideToggleForHideUiIfNecessary(float verticalMousePosition)
        {
            if (MainGO == null)
            {
                // This may be null in quick scene changes
                return;
            }
            // The band is twice the toggle height and is scaled to pixels, since the mouse
            // position is in pixels. A 20-unit toggle at scale factor 1.5 gives 60 px; with the UI
            // visible and a 40-unit toolbar, it becomes 120.
            float enableTopBarWidth = rectTransform.sizeDelta.y * 2;

            uiController = GameObject.Find("UI").GetComponent<UIController>();
            enableTopBarWidth *= uiController.canvasScaler.scaleFactor;
            if (this.isVisibleUI.Value)
            {
                float toolbarHeight = uiController.toolbar.GetComponent<RectTransform>().sizeDelta.y;
                enableTopBarWidth += toolbarHeight * uiController.canvasScaler.scaleFactor;
            }

            // Screen y grows upward, so Screen.height minus the mouse y is the distance from the
            // top. At height 1080 and mouse y 1000 that is 80, which is within a 100 px band.
            var mouseOnBox = Screen.height - verticalMousePosition <= enableTopBarWidth;

            // Only the Image is switched, not the GameObject, so Update keeps running and can show
            // the toggle again.
            MainGO.GetComponent<Image>().enabled =
                this.active &
                 mouseOnBox;
        }
    }
}
